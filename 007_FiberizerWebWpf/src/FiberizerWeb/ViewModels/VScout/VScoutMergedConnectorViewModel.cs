/*
 * Notifying state for one connector row built from a single merged event: index labels, span
 * membership, distance, loss, level, reflectance, type and selection. Validate checks the
 * reflectance against a per-wavelength threshold and reports whether that comparison ran, and
 * AsEvents wraps the merged event in a one-element array. Computed span membership comes from Span
 * and Index, while OutOfSpan2 and OutOfSpanWithEventLoss are separate stored flags that outside
 * code sets.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using Caliburn.Micro;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerWeb.DocumentManagement.Documents.VScout;
using FiberizerWeb.Infrastructure;

#endregion

namespace FiberizerWeb.ViewModels.VScout
{
    /// <summary>
    /// The debugger shows the two index labels instead of the type name.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Index2} {IndexReversed2}")]
    public class VScoutMergedConnectorViewModel : PropertyChangedBase, IVScoutConnector, IVScoutElement
    {
        /// <summary>
        /// Only DistanceKm uses this tolerance; the nullable values are compared exactly with
        /// Equals.
        /// </summary>
        private const double Tolerance = 1e-8;

        private string _index2;
        private string _indexReversed2;
        private bool _outOfSpan2;
        private bool _outOfSpanWithEventLoss;
        private int _wavelength;
        private double _distanceKm;
        private double? _loss;
        private double? _level;
        private double? _reflectance;
        private ConnectorType _type;
        private bool _isSelected;
        private ApiLinkMapThresholdsCheckResult _thresholdsCheckResult;
        private ApiLinkMapMergedEvent _mergedEvent;

        public int Index { get; set; }

        public LinkMapSpan Span { get; set; }

        /// <summary>
        /// False when Span is null, so a connector without a span counts as out of span.
        /// </summary>
        public bool IsInsideSpan => Span?.HasFiber(Index) ?? false;

        public bool OutOfSpan => !IsInsideSpan;

        public string Index2
        {
            get => _index2;
            set
            {
                // String == compares contents, so reassigning an equal label raises no
                // notification.
                if (_index2 == value)
                    return;
                _index2 = value;
                NotifyOfPropertyChange(() => Index2);
            }
        }

        public string IndexReversed2
        {
            get => _indexReversed2;
            set
            {
                if (_indexReversed2 == value)
                    return;
                _indexReversed2 = value;
                NotifyOfPropertyChange(() => IndexReversed2);
            }
        }

        public bool OutOfSpan2
        {
            get => _outOfSpan2;
            set
            {
                if (_outOfSpan2 == value)
                    return;
                _outOfSpan2 = value;
                NotifyOfPropertyChange(() => OutOfSpan2);
            }
        }

        public bool OutOfSpanWithEventLoss
        {
            get => _outOfSpanWithEventLoss;
            set
            {
                if (_outOfSpanWithEventLoss == value)
                    return;
                _outOfSpanWithEventLoss = value;
                NotifyOfPropertyChange(() => OutOfSpanWithEventLoss);
            }
        }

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

        public double DistanceKm
        {
            get => _distanceKm;
            set
            {
                if (Math.Abs(_distanceKm - value) < Tolerance)
                    return;
                _distanceKm = value;
                NotifyOfPropertyChange(() => DistanceKm);
            }
        }

        public double? Loss
        {
            get => _loss;
            set
            {
                if (Equals(_loss, value))
                    return;
                _loss = value;
                NotifyOfPropertyChange(() => Loss);
            }
        }

        public double? Level {
            get => _level;
            set
            {
                if (Equals(_level, value))
                    return;
                _level = value;
                NotifyOfPropertyChange(() => Level);
            }
        }

        public double? Reflectance
        {
            get => _reflectance;
            set
            {
                if (Equals(_reflectance, value))
                    return;
                _reflectance = value;
                NotifyOfPropertyChange(() => Reflectance);
            }
        }

        public ConnectorType Type
        {
            get => _type;
            set
            {
                if (_type == value)
                    return;
                _type = value;
                NotifyOfPropertyChange(() => Type);
            }
        }

        /// <summary>
        /// Starts valid and stays so until Validate assigns it.
        /// </summary>
        private bool _isValid = true;

        public bool IsValid
        {
            get => _isValid;
            set
            {
                if (_isValid == value)
                    return;
                _isValid = value;
                NotifyOfPropertyChange(() => IsValid);
            }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                NotifyOfPropertyChange(() => IsSelected);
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

        public ApiLinkMapMergedEvent MergedEvent
        {
            get => _mergedEvent;
            set
            {
                // Reference comparison: a different object with identical content still replaces
                // the stored one and notifies.
                if (_mergedEvent == value)
                    return;
                _mergedEvent = value;
                NotifyOfPropertyChange(() => MergedEvent);
            }
        }

        /// <summary>
        /// Always exactly one element. When no merged event is set, that element is null. A new
        /// array is built on every read.
        /// </summary>
        public ApiLinkMapMergedEvent[] AsEvents => new[] { _mergedEvent };

        /// <summary>
        /// Returns at most one wavelength, this connector's own, and only when a reflectance
        /// threshold comparison actually ran.
        /// </summary>
        public List<int> Validate(IVscoutValidationSettings settings)
        {
            var wavelengthsValidated = new List<int>();
            // Records the wavelength and passes the comparison result through; as the last operand
            // of the || chain it runs only when every earlier condition is false.
            Func<bool, int, bool> wvSetter = (x, wavelength) =>
            {
                wavelengthsValidated.Add(wavelength);
                return x;
            };

            // Passes without comparing when pass/fail or reflectance checking is off, when no
            // reflectance is known, or when the wavelength has no threshold. Otherwise reflectance
            // -45 against threshold -40 passes because -45 <= -40, while -35 fails; both cases
            // record the wavelength.
            IsValid =
                !settings.EnableOtdrPassFail || !settings.ReflectanceActive ||
                !Reflectance.HasValue ||
                !settings.TryGetReflectance(Wavelength, out var reflectance) ||
                wvSetter(Reflectance <= reflectance, Wavelength);

            return wavelengthsValidated;
        }
    }
}
