/*
 * Describes a connector in a report with its loss and reflectance at one wavelength, and validates
 * only its reflectance against the limit in the settings. Validate sets IsValid and returns the
 * wavelength if a comparison ran, otherwise an empty list.
 */
using FiberizerWeb.DocumentManagement.Documents.VScout;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ViewModels.VScout;
using System;
using System.Collections.Generic;

namespace FiberizerReport.VScout.ViewModels
{
    public class ReportVScoutMergedConnectorViewModel : IVScoutConnector
    {
        public int Index { get; set; }
        public LinkMapSpan Span { get; set; }
        /// <summary>
        /// The connector is always reported as inside its span.
        /// </summary>
        public bool OutOfSpan => false;
        public int Wavelength { get; set; }
        public double DistanceKm { get; set; }
        public double? Loss { get; set; }
        public double? Reflectance { get; set; }
        public ConnectorType Type { get; set; }
        public bool IsValid { get; private set; }
        public bool IsSelected { get; set; }
        public string Index2 { get; set; }
        public string IndexReversed2 { get; set; }
        public bool OutOfSpan2 { get; set; }
        public bool OutOfSpanWithEventLoss { get; set; }

        public List<int> Validate(IVscoutValidationSettings settings)
        {
            var wavelengthsValidated = new List<int>();

            Func<bool, int, bool> rememberWavelength = (x, wavelength) =>
            {
                wavelengthsValidated.Add(wavelength);
                return x;
            };

            var disableTests = !(settings?.EnableOtdrPassFail ?? false);
            // The connector is valid with no comparison when settings are null, pass/fail is off,
            // reflectance checks are inactive, Reflectance is missing, or the wavelength has no
            // limit. Otherwise it passes when Reflectance <= limit, e.g. -45 against -40 passes.
            // Loss is never checked.
            IsValid = disableTests || !settings.ReflectanceActive || !Reflectance.HasValue ||
                      !settings.TryGetReflectance(Wavelength, out var reflectance) ||
                      rememberWavelength(Reflectance <= reflectance, Wavelength);
            return wavelengthsValidated;
        }
    }
}
