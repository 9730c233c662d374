/*
 * Represents the fiber that follows event Index in a link map and checks each wavelength's section
 * attenuation against the limit in the settings. Validate sets each parameter's
 * SectionAttenationIsValid and the combined IsValid. It returns the wavelengths for which a limit
 * comparison actually ran.
 */
using System;
using System.Collections.Generic;
using FiberizerWeb.DocumentManagement.Documents.VScout;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ViewModels.VScout;

namespace FiberizerReport.VScout.ViewModels
{
    public class ReportVScoutFiberViewModel : IVScoutElement
    {
        public int Index { get; set; }
        public LinkMapSpan Span { get; set; }
        public List<ReportVScoutFiberParameterViewModel> FiberParameters { get; } = new List<ReportVScoutFiberParameterViewModel>();
        public double DistanceKm { get; set; }

        /// <summary>
        /// Span must be set before this is read. The fiber is inside when Index is from BeginIndex
        /// up to, but not including, EndIndex.
        /// </summary>
        public bool IsInsideSpan => Span.HasFiber(Index);
        public bool OutOfSpan => !IsInsideSpan;

        public bool IsValid { get; private set; }

        public bool IsSelected { get; set; }

        public bool OutOfSpan2 { get; set; }

        public List<int> Validate(IVscoutValidationSettings settings)
        {
            var wavelengthsValidated = new List<int>();

            // Records the wavelength as a side effect and passes the comparison result through, so
            // only wavelengths that reach the comparison are returned.
            Func<bool, int, bool> rememberWavelength = (x, wavelength) =>
            {
                wavelengthsValidated.Add(wavelength);
                return x;
            };

            // Null settings or pass/fail turned off make every parameter valid with no comparison
            // and without touching Span.
            var disableTests = !(settings?.EnableOtdrPassFail ?? false);
            // Reset on each call so the result reflects only this run.
            IsValid = true;

            foreach (var fiberParameter in FiberParameters)
            {
                // Short-circuit order matters. Tests disabled, a fiber outside the span, or no
                // limit for the wavelength all give valid with nothing recorded. Infinite
                // attenuation fails unrecorded. Otherwise the parameter passes when attenuation <=
                // limit, e.g. 0.35 against 0.3 fails, and a null attenuation is compared as 0.
                fiberParameter.SectionAttenationIsValid = disableTests || !IsInsideSpan ||
                                                          !settings.TryGetAttenuation(fiberParameter.Wavelength, out var attenuation)
                                                          || fiberParameter.SectionAttenuation.GetValueOrDefault() != double.PositiveInfinity &&
                                                          rememberWavelength(fiberParameter.SectionAttenuation.GetValueOrDefault() <= attenuation,
                                                                              fiberParameter.Wavelength);
                // One failing parameter makes the whole fiber invalid.
                IsValid = IsValid && fiberParameter.SectionAttenationIsValid;
            }

            return wavelengthsValidated;
        }
    }
}
