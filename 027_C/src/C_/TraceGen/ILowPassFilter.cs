/*
 * Contract for a low-pass filter: time constant and step, derived cutoff and noise ratio, Start
 * and per-sample Get, plus step-response level and time.
 */
namespace TraceGen
{
    public interface ILowPassFilter
    {
        double TimeConstant { get; set; }
        double TimeStep { get; set; }
        double CutoffFrequency { get; }
        double NoiseStandardDeviationChangeRatio { get; }
        void Start();
        double Get(double input);
        double GetFilteredStepLevel(double stepFrom, double stepTo, double time);
        double GetFilteredStepTime(double stepFrom, double stepTo, double level);
    }
}
