/*
 * Noise source that always returns 0; its standard deviation is stored but never used.
 */
namespace TraceGen
{
    public class ZeroNoiseGenerator : INoiseGenerator
    {
        public double NoiseStandardDeviation { get; set; }

        public double GetNoise()
        {
            return 0;
        }
    }
}
