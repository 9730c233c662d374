/*
 * Produces additive noise by scaling GaussianRandom draws by the configured standard deviation,
 * which starts at 0, so a new generator returns 0 until it is set.
 */
using System;
using TraceGen.Utils;

namespace TraceGen
{
    public class NoiseGenerator : INoiseGenerator
    {
        private readonly GaussianRandom _randomizer = new GaussianRandom();

        private double _noiseStandardDeviation;

        public double NoiseStandardDeviation
        {
            get { return _noiseStandardDeviation; }
            set
            {
                // Zero is accepted and silences the noise.
                if (value < 0.0)
                {
                    throw new ArgumentException("Noise standard deviation cannot be negative");
                }
                _noiseStandardDeviation = value;
            }
        }

        public double GetNoise()
        {
            return _randomizer.Next() * _noiseStandardDeviation;
        }
    }
}
