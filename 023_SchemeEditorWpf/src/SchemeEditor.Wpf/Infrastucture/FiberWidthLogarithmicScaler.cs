namespace SchemeEditor.Infrastucture
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Widens fibres by the logarithm of their length: the shortest keeps its width, the longest gets MaxScaleFactor times it.
    /// </summary>
    public class FiberWidthLogarithmicScaler
    {
        private const double MaxScaleFactor = 2;
        private readonly double _minLength;
        private readonly double _maxLength;

        public FiberWidthLogarithmicScaler(IEnumerable<double> lengths)
        {
            var positiveLengths = lengths.Where(l => l > 0).ToList();
            if (positiveLengths.Any())
            {
                _minLength = positiveLengths.Min();
                _maxLength = positiveLengths.Max();
            }
        }

        public bool ShouldScale(double length)
        {
            return _maxLength > _minLength && length > _minLength;
        }

        public double GetScaleFactorFor(double length)
        {
            return 1 + (MaxScaleFactor - 1) * Math.Log(length / _minLength) / Math.Log(_maxLength / _minLength);
        }
    }
}
