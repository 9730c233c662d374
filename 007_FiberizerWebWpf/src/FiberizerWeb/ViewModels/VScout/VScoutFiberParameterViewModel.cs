/*
 * Holds one wavelength's fiber section values and derives SectionAttenuation as loss per unit
 * length. The setters only store and notify. Attenuation is recalculated by Init, or by
 * CalculateSectionAttenuation, which the owning fiber view model calls when SectionLoss or
 * SectionLength changes.
 */
#region Namespaces

using System;
using System.Windows;
using Caliburn.Micro;
using FiberizerApi.Shared.Models.LinkMap;

#endregion

namespace FiberizerWeb.ViewModels.VScout
{
    public class VScoutFiberParameterViewModel : PropertyChangedBase
    {
        private const double Tolerance = 1e-8;

        private int _wavelength;
        private double _sectionLength;
        private double? _sectionLoss;
        private double? _sectionAttenuation;
        private bool _sectionAttenationIsValid;
        private ApiLinkMapThresholdsCheckResult _thresholdsCheckResult;

        public int Wavelength
        {
            get => _wavelength;
            set
            {
                if (_wavelength == value)
                    return;
                _wavelength = value;
                NotifyOfPropertyChange(() => Wavelength);
            }
        }

        public double SectionLength
        {
            get => _sectionLength;
            set
            {
                if (Math.Abs(_sectionLength - value) < Tolerance)
                    return;
                _sectionLength = value;
                NotifyOfPropertyChange(() => SectionLength);
            }
        }

        public double? SectionLoss
        {
            get => _sectionLoss;
            set
            {
                if (Equals(_sectionLoss, value))
                    return;
                _sectionLoss = value;
                NotifyOfPropertyChange(() => SectionLoss);
            }
        }

        public double? SectionAttenuation
        {
            get => _sectionAttenuation;
            set
            {
                if (Equals(_sectionAttenuation, value))
                    return;
                _sectionAttenuation = value;
                NotifyOfPropertyChange(() => SectionAttenuation);
            }
        }

        public bool SectionAttenationIsValid
        {
            get => _sectionAttenationIsValid;
            set
            {
                if (_sectionAttenationIsValid == value)
                    return;
                _sectionAttenationIsValid = value;
                NotifyOfPropertyChange(() => SectionAttenationIsValid);
            }
        }

        public ApiLinkMapThresholdsCheckResult ThresholdsCheckResult
        {
            get => _thresholdsCheckResult;
            set
            {
                if (_thresholdsCheckResult == value)
                    return;
                _thresholdsCheckResult = value;
                NotifyOfPropertyChange(() => ThresholdsCheckResult);
            }
        }

        /// <summary>
        /// Computes attenuation once from the initial values and returns this for chaining.
        /// </summary>
        public VScoutFiberParameterViewModel Init()
        {
            CalculateSectionAttenuation();
            return this;
        }

        /// <summary>
        /// Loss is checked before length, so a loss within 1e-8 of zero yields 0 even on a
        /// zero-length section. For example, loss 0.7 over length 3.5 gives 0.2, and a null loss
        /// gives null.
        /// </summary>
        public void CalculateSectionAttenuation()
        {
            if (!_sectionLoss.HasValue)
                SectionAttenuation = null;
            else if (Math.Abs(_sectionLoss.Value) < Tolerance)
                SectionAttenuation = 0.0;
            else
            {
                // A nonzero loss over a length within 1e-8 of zero gives an infinity with the
                // loss's sign, so -0.2 gives negative infinity; the fiber's Validate fails
                // positive infinity.
                if (Math.Abs(_sectionLength) < Tolerance)
                    SectionAttenuation = _sectionLoss < 0 ? double.NegativeInfinity : double.PositiveInfinity;
                else
                    SectionAttenuation = _sectionLoss / _sectionLength;
            }
        }
    }
}
