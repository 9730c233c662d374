/*
 * Converts optical power to electrical power one to one, clamped to 0..SaturationPower, so with
 * SaturationPower left at 0 every output is 0.
 */
namespace TraceGen
{
    public class Photodiode : IPhotodiode
    {
        public double SaturationPower { get; set; }

        public double GetElectricalPower(double opticalPower)
        {
            if (opticalPower > SaturationPower)
            {
                return SaturationPower;
            }
            if (opticalPower < 0)
            {
                return 0;
            }
            return opticalPower;
        }
    }
}
