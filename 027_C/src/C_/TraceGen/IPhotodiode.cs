/*
 * Maps optical power to electrical power, with a settable saturation power.
 */
namespace TraceGen
{
    public interface IPhotodiode
    {
        double SaturationPower { get; set; }
        double GetElectricalPower(double opticalPower);
    }
}
