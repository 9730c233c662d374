/*
 * Plain value type holding a pulse's length, power, wavelength and ghost-suppression flag.
 */
namespace TraceGen
{
    public struct PilotPulse
    {
        public double Length { get; set; }
        public double Power { get; set; }
        public double Wavelength { get; set; }
        public bool SuppressGhosts { get; set; }
    }
}
