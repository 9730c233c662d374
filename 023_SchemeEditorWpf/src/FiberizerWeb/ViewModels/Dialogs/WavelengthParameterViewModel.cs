/*
 * Edits one wavelength's parameters for a dialog. Initialize wraps the JSON-serialized Wavelength,
 * DynamicRange and MinAttenuationDeadZone values in three SimpleParameterViewModel children, each
 * with its own range check. It then watches each child's HasErrors through CompositionObserver.
 * Every change is routed to RefreshError, which keeps a per-property error map exposed through
 * INotifyDataErrorInfo and also joined into the Errors text. BeforeSave parses the children's text
 * back into the serialized properties. Initialize must run before BeforeSave or Dispose, since it
 * creates both the children and the subscriptions that Dispose releases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Caliburn.Micro;
using Languages;
using Newtonsoft.Json;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using SchemeEditor.Wpf.ViewModels;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class WavelengthParameterViewModel : PropertyChangedBase, INotifyDataErrorInfo, IDisposable
    {
        /// <summary>
        /// Holds the three observer registrations made in Initialize; it stays null until then.
        /// </summary>
        private IDisposable[] _subscriptions;
        private SimpleParameterViewModel _wavelengthViewModel;
        private SimpleParameterViewModel _dynamicRangeViewModel;
        private SimpleParameterViewModel _minAttenuationDeadZoneViewModel;
        /// <summary>
        /// Defaults to the first entry of the list below, "FC/UPC".
        /// </summary>
        private string _opticalConnectorType = _opticalConnectorTypes.First();
        /// <summary>
        /// Expression-bodied, so every read builds a fresh array with the same six entries.
        /// </summary>
        private static string[] _opticalConnectorTypes => new[] {"FC/UPC", "SC/UPC", "ST/UPC", "FC/APC", "SC/APC", "ST/APC"};
        /// <summary>
        /// Keyed by the parent property name, such as "Wavelength", with the child's Errors text as
        /// the value; a key holds at most one message.
        /// </summary>
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();

        /// <summary>
        /// These three are what gets serialized; the child view models are rebuilt from them by
        /// Initialize and copied back by BeforeSave.
        /// </summary>
        [JsonProperty(nameof(Wavelength))] public double Wavelength { get; set; }
        [JsonProperty(nameof(DynamicRange))] public double? DynamicRange { get; set; }
        [JsonProperty(nameof(MinAttenuationDeadZone))] public double? MinAttenuationDeadZone { get; set; }

        public SimpleParameterViewModel WavelengthViewModel
        {
            get => _wavelengthViewModel;
            set
            {
                if (ReferenceEquals(_wavelengthViewModel, value))
                {
                    return;
                }

                _wavelengthViewModel = value;
                NotifyOfPropertyChange(() => WavelengthViewModel);
            }
        }

        public SimpleParameterViewModel DynamicRangeViewModel
        {
            get => _dynamicRangeViewModel;
            set
            {
                if (ReferenceEquals(_dynamicRangeViewModel, value))
                {
                    return;
                }

                _dynamicRangeViewModel = value;
                NotifyOfPropertyChange(() => DynamicRangeViewModel);
            }
        }

        public SimpleParameterViewModel MinAttenuationDeadZoneViewModel
        {
            get => _minAttenuationDeadZoneViewModel;
            set
            {
                if (ReferenceEquals(_minAttenuationDeadZoneViewModel, value))
                {
                    return;
                }

                _minAttenuationDeadZoneViewModel = value;
                NotifyOfPropertyChange(() => MinAttenuationDeadZoneViewModel);
            }
        }

        public string[] OpticalConnectorTypes => _opticalConnectorTypes;

        [JsonProperty(nameof(OpticalConnectorType))]
        public string OpticalConnectorType
        {
            get => _opticalConnectorType;
            set
            {
                if (_opticalConnectorType == value)
                {
                    return;
                }

                _opticalConnectorType = value;
                NotifyOfPropertyChange(() => OpticalConnectorType);
            }
        }

        /// <summary>
        /// A null or empty name returns every stored message; an unknown name returns an empty
        /// array rather than null.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return _errors.Values;
            }

            if (!_errors.TryGetValue(propertyName, out var error))
            {
                return new string[0];
            }

            return new[] {error};
        }

        private string _Errors;

        /// <summary>
        /// Raising HasErrors here lets bindings re-read it, since HasErrors is computed from the
        /// error map and has no setter of its own.
        /// </summary>
        public string Errors
        {
            get => _Errors;
            set
            {
                if (_Errors == value)
                {
                    return;
                }

                _Errors = value;
                NotifyOfPropertyChange(() => Errors);
                NotifyOfPropertyChange(() => HasErrors);
            }
        }

        /// <summary>
        /// True while any child has a recorded error, regardless of the Errors text.
        /// </summary>
        public bool HasErrors => _errors.Any();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Called by the observers whenever a child's HasErrors changes. It records or clears that
        /// child's message, and raises ErrorsChanged only when the map actually changes. A valid
        /// child with no prior entry leaves the map untouched.
        /// </summary>
        public void RefreshError(string propertyName, SimpleParameterViewModel simpleParameterViewModel)
        {
            if (simpleParameterViewModel.HasErrors)
            {
                _errors[propertyName] = simpleParameterViewModel.Errors;
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
            else if (_errors.ContainsKey(propertyName))
            {
                _errors.Remove(propertyName);
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }

            // Rebuilds the summary from the whole map. For example, with only a Wavelength error
            // "x" the text becomes "Wavelength x"; two errors are separated by a newline.
            Errors = string.Join("\n", _errors.Select(keyValue => $"{keyValue.Key} {keyValue.Value}"));
        }

        /// <summary>
        /// Returns this so callers can construct and initialize in one expression.
        /// validateMeInParent lets the owner veto a wavelength, for example against its sibling
        /// entries.
        /// </summary>
        public WavelengthParameterViewModel Initialize(Func<WavelengthParameterViewModel, bool>  validateMeInParent)
        {
            var wavelengthViewModel = new SimpleParameterViewModel {ParameterName = nameof(Wavelength)};
            // Invariant culture keeps the decimal point independent of the user's locale.
            wavelengthViewModel.StringValue = Wavelength.ToString(CultureInfo.InvariantCulture);
            // The parent callback runs last and only when the text already parses and lies within
            // 1 to 9999, because && short-circuits.
            wavelengthViewModel.IsValid = delegate(string s) { return SimpleParameterViewModel.IsPositiveDouble(s) && SimpleParameterViewModel.IsInRanges(s, 1, 9999) && validateMeInParent(this); };
            // Mirrors the order of IsValid. A bad number reports the parse message, and an
            // out-of-range value reports the range. A value that passes both can only have failed
            // the parent check, so it is reported as already used.
            wavelengthViewModel.WhyNotValid = s => SimpleParameterViewModel.IsPositiveDouble(s) ? !SimpleParameterViewModel.IsInRanges(s, 1, 9999) ? SimpleParameterViewModel.WhyNotInRanges(s, 1, 9999) : string.Format(Strings.IDS_X_value_is_already_used, s) : SimpleParameterViewModel.WhyNotPositiveDouble(s);
            WavelengthViewModel = wavelengthViewModel;

            var dynamicRangeViewModel = new SimpleParameterViewModel {ParameterName = nameof(DynamicRange)};
            // A missing DynamicRange starts the editor at 42, and a missing MinAttenuationDeadZone
            // below starts at 4.
            dynamicRangeViewModel.StringValue = (DynamicRange ?? 42).ToString(CultureInfo.InvariantCulture);
            dynamicRangeViewModel.IsValid = delegate(string s) { return SimpleParameterViewModel.IsPositiveDouble(s) && SimpleParameterViewModel.IsInRanges(s, 15, 65); };
            dynamicRangeViewModel.WhyNotValid = s => SimpleParameterViewModel.IsPositiveDouble(s) ? SimpleParameterViewModel.WhyNotInRanges(s, 15, 65) : SimpleParameterViewModel.WhyNotPositiveDouble(s);
            DynamicRangeViewModel = dynamicRangeViewModel;

            var minAttenuationDeadZoneViewModel = new SimpleParameterViewModel {ParameterName = nameof(MinAttenuationDeadZone)};
            minAttenuationDeadZoneViewModel.StringValue = (MinAttenuationDeadZone ?? 4).ToString(CultureInfo.InvariantCulture);
            minAttenuationDeadZoneViewModel.IsValid = delegate(string s) { return SimpleParameterViewModel.IsPositiveDouble(s) && SimpleParameterViewModel.IsInRanges(s, 1, 50); };
            minAttenuationDeadZoneViewModel.WhyNotValid = s => SimpleParameterViewModel.IsPositiveDouble(s) ? SimpleParameterViewModel.WhyNotInRanges(s, 1, 50) : SimpleParameterViewModel.WhyNotPositiveDouble(s);
            MinAttenuationDeadZoneViewModel = minAttenuationDeadZoneViewModel;

            // Each handler fires when the tracked child's HasErrors changes and reports under the
            // parent property name, so the keys in the error map match the serialized properties.
            _subscriptions = new[]
            {
                CompositionObserver
                    .TrackProp(WavelengthViewModel)
                    .RegisterHandler(w => w.HasErrors, w => RefreshError(nameof(Wavelength), w)),
                CompositionObserver
                    .TrackProp(DynamicRangeViewModel)
                    .RegisterHandler(dr => dr.HasErrors, dr => RefreshError(nameof(DynamicRange), dr)),
                CompositionObserver
                    .TrackProp(MinAttenuationDeadZoneViewModel)
                    .RegisterHandler(ma => ma.HasErrors, ma => RefreshError(nameof(MinAttenuationDeadZone), ma))
            };
            return this;
        }

        /// <summary>
        /// Overwrites all three serialized values from the current editor text, so it should run
        /// only after Initialize has created the children.
        /// </summary>
        public void BeforeSave()
        {
            Wavelength = SimpleParameterViewModel.GetDouble(WavelengthViewModel.StringValue);
            DynamicRange = SimpleParameterViewModel.GetDouble(DynamicRangeViewModel.StringValue);
            MinAttenuationDeadZone = SimpleParameterViewModel.GetDouble(MinAttenuationDeadZoneViewModel.StringValue);
        }

        /// <summary>
        /// Releases the observers so the children no longer call back into this instance; it relies
        /// on Initialize having filled the array.
        /// </summary>
        public void Dispose()
        {
            foreach (var s in _subscriptions)
            {
                s.Dispose();
            }

            _subscriptions = null;
        }
    }
}
