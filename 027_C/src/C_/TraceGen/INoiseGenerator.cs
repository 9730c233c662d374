/*
 * Noise source returning samples with a settable standard deviation.
 */
namespace TraceGen
{
    public interface INoiseGenerator
    {
        double NoiseStandardDeviation { get; set; }
        double GetNoise();
    }
}
