/*
 * Holds the attenuation, backscatter coefficient and refractive index of a fiber at one
 * wavelength. The constructor starts from the field defaults and replaces each with the entry for
 * that exact wavelength from the static tables when one exists, so a table needs to list only the
 * wavelengths it knows. The three values are persistent and raise change notifications only when
 * they actually change.
 */
using SchemeEditor.Infrastucture;
using System.Collections.Generic;

namespace SchemeEditor.ViewModels
{
    public class FiberWavelengthParametersViewModel : WavelengthParametersViewModel
    {
        public FiberWavelengthParametersViewModel(FiberViewModel parent, double wavelength) : base(parent, wavelength)
        {
            // Keys are doubles matched exactly: 1310 finds its entries, while 1311 keeps every
            // field default. For 850 the refractive index and backscatter coefficient come from
            // the tables, but attenuation stays 0.183 because its table has no 850 entry.
            if (DefaultWavelengthToBackscatterCoefficient.ContainsKey(wavelength))
            {
                BackscatterCoefficient = DefaultWavelengthToBackscatterCoefficient[wavelength];
            }
            if (DefaultWavelengthToRefractiveIndex.ContainsKey(wavelength))
            {
                RefractiveIndex = DefaultWavelengthToRefractiveIndex[wavelength];
            }
            if (DefaultWavelengthToAttenuation.ContainsKey(wavelength))
            {
                Attenuation = DefaultWavelengthToAttenuation[wavelength];
            }
        }


        [Persistent]
        public double Attenuation
        {
            get { return _attenuation; }
            set
            {
                // Equal values return early so bindings get no redundant notification; the other
                // two setters follow the same pattern.
                if (_attenuation.Equals(value))
                {
                    return;
                }
                _attenuation = value;
                NotifyOfPropertyChange(() => Attenuation);
            }
        }

        [Persistent]
        public double BackscatterCoefficient
        {
            get { return _backscatterCoefficient; }
            set
            {
                if (_backscatterCoefficient.Equals(value))
                {
                    return;
                }
                _backscatterCoefficient = value;
                NotifyOfPropertyChange(() => BackscatterCoefficient);
            }
        }

        [Persistent]
        public double RefractiveIndex
        {
            get { return _refractiveIndex; }
            set
            {
                if (_refractiveIndex.Equals(value))
                {
                    return;
                }
                _refractiveIndex = value;
                NotifyOfPropertyChange(() => RefractiveIndex);
            }
        }

        /// <summary>
        /// Fallbacks kept whenever the constructor finds no table entry for the wavelength.
        /// </summary>
        private double _attenuation = 0.183;
        private double _backscatterCoefficient = -80;
        private double _refractiveIndex = 1.496;

        /// <summary>
        /// Shared by every instance and read only in the constructor, so changing a table later
        /// leaves existing parameter sets as they are.
        /// </summary>
        public static readonly Dictionary<double, double> DefaultWavelengthToRefractiveIndex =
            new Dictionary<double, double>
            {
                { 850, 1.49 },
                { 1300, 1.486 },
                { 1310, 1.4677 },
                { 1490, 1.468 },
                { 1550, 1.4682 },
                { 1625, 1.4686 }
            };

        public static readonly Dictionary<double, double> DefaultWavelengthToBackscatterCoefficient =
            new Dictionary<double, double>
            {
                { 850, -72 },
                { 1300, -75 },
                { 1310, -80 },
                { 1490, -81 },
                { 1550, -81 },
                { 1625, -81 }
            };

        public static readonly Dictionary<double, double> DefaultWavelengthToAttenuation =
            new Dictionary<double, double>
            {
                { 1310, 0.3 },
                { 1490, 0.25 },
                { 1550, 0.2 },
                { 1625, 0.2 }
            };
    }
}
