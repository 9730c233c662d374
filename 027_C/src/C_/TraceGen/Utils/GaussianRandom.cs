using System;

namespace TraceGen.Utils
{
    /// <summary>
    /// Random-number generator that generates Gaussian-distributed numbers.
    /// </summary>
    /// <remarks>
    /// This is a polar implementation of Box-Muller transform, saving one normal random number
    /// and using it to generate the next one. The random number generation itself remains
    /// the same as <see cref="System.Random"/>'s one, so the original seed can be passed through the constructor,
    /// as well as one can save the original seed and replay the generation process.
    /// </remarks>
    class GaussianRandom
    {
        private bool _isNextStandardNormalValueReady;
        private double _nextStandardNormalValue;
        private readonly Random _random;

        public GaussianRandom()
        {
            _random = new Random();
        }

        public GaussianRandom(int seed)
        {
            _random = new Random(seed);
        }

        public double Next()
        {
            if (_isNextStandardNormalValueReady)
            {
                _isNextStandardNormalValueReady = false;
                return _nextStandardNormalValue;
            }
            double mu1, mu2, q;
            do
            {
                mu1 = 2.0 * _random.NextDouble() - 1.0;
                mu2 = 2.0 * _random.NextDouble() - 1.0;
                q = mu1 * mu1 + mu2 * mu2;
            }
            while (q >= 1.0 || Math.Abs(q) < double.Epsilon);

            var s = Math.Sqrt(-2.0 * Math.Log(q) / q);

            _nextStandardNormalValue = mu2 * s;
            _isNextStandardNormalValueReady = true;
            return mu1 * s;
        }
    }
}
