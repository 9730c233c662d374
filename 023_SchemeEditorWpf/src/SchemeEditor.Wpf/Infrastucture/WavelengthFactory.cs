namespace SchemeEditor.Infrastucture
{
    using System.Collections.Generic;
    using System.Linq;

    public class WavelengthFactory
    {
        private readonly HashSet<double> _usedWavelengths;

        public readonly List<double> StandardWavelengths = new List<double> { 1310, 1490, 1550, 1625 };
        private const double Initial = 1000;
        public const double Min = 1;
        public const double Max = 9999;

        public WavelengthFactory()
        {
            _usedWavelengths = new HashSet<double>();
        }

        /// <summary>
        /// Seeds the used set, for instance with wavelengths already present; duplicate inputs
        /// collapse into one entry.
        /// </summary>
        public WavelengthFactory(IEnumerable<double> usedWavelength)
        {
            _usedWavelengths = new HashSet<double>(usedWavelength);
        }

        public double GenerateNew()
        {
            foreach (var wavelen in StandardWavelengths.Where(wavelen => !IsUsed(wavelen)))
            {
                _usedWavelengths.Add(wavelen);

                return wavelen;
            }

            // Reached only when all standard values are used. Example: with 1000 and 1001 used,
            // 1002 is returned and recorded.
            var actualWavelength = Initial;
            while (IsUsed(actualWavelength))
            {
                ++actualWavelength;

                if (actualWavelength > Max)
                {
                    actualWavelength = Min;
                }
            }

            _usedWavelengths.Add(actualWavelength);

            return actualWavelength;
        }

        public bool IsUsed(double wavelength)
        {
            return _usedWavelengths.Contains(wavelength);
        }
    }
}
