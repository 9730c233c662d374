/*
 * Passes optical power through without clipping; SaturationPower is only stored for callers to
 * read.
 */
namespace TraceGen
{
    public class ZeroPhotodiode : IPhotodiode
    {
        public double SaturationPower { get; set; }

        public double GetElectricalPower(double opticalPower)
        {
            return opticalPower;
        }
    }
}
