/*
 * A dialog view model for editing one wavelength together with its loss, power and ORL thresholds.
 * The constructor wraps each editable value in a SimpleParameterViewModel that has its own
 * validation rule, and each min/max pair checks its values against each other. Subscriptions route
 * every parameter's HasErrors changes into RefreshError, which keeps a shared error dictionary,
 * the Errors text and CanOk in step. Text changes in one bound of a pair re-validate the other
 * bound. GetResult parses the texts into a Result, HasChanges compares that against the
 * constructor's values, and Dispose releases the subscriptions.
 */
using Fiberizer.Common;
using FiberizerShared;
using Languages;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using SchemeEditor.Wpf.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace FiberizerWeb.ViewModels.Dialogs
{
    /// <summary>
    /// Implements INotifyDataErrorInfo by gathering the errors of its child parameter view models
    /// under their property names, and IDisposable so the tracking subscriptions can be released.
    /// </summary>
    public class EditOltsThresholdsDialogViewModel : ScreenDialogViewModel, INotifyDataErrorInfo, IDisposable
    {
        /// <summary>
        /// Returned by GetResult: the wavelength text plus a newly built OltsThreshold holding the
        /// parsed values and enabled flags.
        /// </summary>
        public struct Result
        {
            public string Wavelength { get; set; }

            public OltsThreshold OltsThreshold { get; set; }
        }

        /// <summary>
        /// Set once from the constructor argument and read-only afterwards.
        /// </summary>
        public int FocusColumnIndex { get; }

        public string OkText { get; set; }

        /// <summary>
        /// Constructor arguments kept so that HasChanges can compare the current edits against
        /// them.
        /// </summary>
        private string _initialWavelength;
        private OltsThreshold _initialOltsThreshold;

        /// <summary>
        /// Filled at the end of the constructor and disposed and set to null in Dispose.
        /// </summary>
        private IDisposable[] _subscriptions;

        private SimpleParameterViewModel _wavelength;
        public SimpleParameterViewModel Wavelength
        {
            get { return _wavelength; }
            set
            {
                // Reference comparison, so assigning the same instance raises no notification.
                if (_wavelength == value)
                    return;

                _wavelength = value;
                NotifyOfPropertyChange(() => Wavelength);
            }
        }

        private SimpleParameterViewModel _lossMin;
        public SimpleParameterViewModel LossMin
        {
            get { return _lossMin; }
            set
            {
                if (_lossMin == value)
                    return;

                _lossMin = value;
                NotifyOfPropertyChange(() => LossMin);
            }
        }

        /// <summary>
        /// The enabled flags are not validated. GetResult parses each value whether or not its flag
        /// is set.
        /// </summary>
        private bool _lossMinEnabled;
        public bool LossMinEnabled
        {
            get => _lossMinEnabled;
            set
            {
                if (_lossMinEnabled == value)
                    return;

                _lossMinEnabled = value;
                NotifyOfPropertyChange(() => LossMinEnabled);
            }
        }

        private SimpleParameterViewModel _lossMax;
        public SimpleParameterViewModel LossMax
        {
            get { return _lossMax; }
            set
            {
                if (_lossMax == value)
                    return;

                _lossMax = value;
                NotifyOfPropertyChange(() => LossMax);
            }
        }

        private bool _lossMaxEnabled;
        public bool LossMaxEnabled
        {
            get => _lossMaxEnabled;
            set
            {
                if (_lossMaxEnabled == value)
                    return;

                _lossMaxEnabled = value;
                NotifyOfPropertyChange(() => LossMaxEnabled);
            }
        }

        private SimpleParameterViewModel _powerMin;
        public SimpleParameterViewModel PowerMin
        {
            get { return _powerMin; }
            set
            {
                if (_powerMin == value)
                    return;

                _powerMin = value;
                NotifyOfPropertyChange(() => PowerMin);
            }
        }

        private bool _powerMinEnabled;
        public bool PowerMinEnabled
        {
            get => _powerMinEnabled;
            set
            {
                if (_powerMinEnabled == value)
                    return;

                _powerMinEnabled = value;
                NotifyOfPropertyChange(() => PowerMinEnabled);
            }
        }

        private SimpleParameterViewModel _powerMax;
        public SimpleParameterViewModel PowerMax
        {
            get { return _powerMax; }
            set
            {
                if (_powerMax == value)
                    return;

                _powerMax = value;
                NotifyOfPropertyChange(() => PowerMax);
            }
        }

        private bool _powerMaxEnabled;
        public bool PowerMaxEnabled
        {
            get => _powerMaxEnabled;
            set
            {
                if (_powerMaxEnabled == value)
                    return;

                _powerMaxEnabled = value;
                NotifyOfPropertyChange(() => PowerMaxEnabled);
            }
        }

        private SimpleParameterViewModel _orl;
        public SimpleParameterViewModel Orl
        {
            get { return _orl; }
            set
            {
                if (_orl == value)
                    return;

                _orl = value;
                NotifyOfPropertyChange(() => Orl);
            }
        }

        private bool _orlEnabled;
        public bool OrlEnabled
        {
            get => _orlEnabled;
            set
            {
                if (_orlEnabled == value)
                    return;

                _orlEnabled = value;
                NotifyOfPropertyChange(() => OrlEnabled);
            }
        }

        /// <summary>
        /// Keyed by property name (nameof(LossMin) and so on), with the child's Errors text as the
        /// value. Only parameters currently in error have an entry.
        /// </summary>
        private readonly Dictionary<string, string> _errorDictionary = new Dictionary<string, string>();

        /// <summary>
        /// A null or empty name returns every message. A name with no entry returns an empty array,
        /// and any other name returns its single message.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
                return _errorDictionary.Values;
            string error;
            if (!_errorDictionary.TryGetValue(propertyName, out error))
                return new string[0];
            return new[] { error };
        }

        /// <summary>
        /// Holds the joined text built by RefreshError. Its setter also announces HasErrors because
        /// that value comes from the same dictionary, though the announcement only fires when the
        /// joined text actually changes.
        /// </summary>
        private string _errors;
        public string Errors
        {
            get { return _errors; }
            set
            {
                if (_errors == value)
                    return;

                _errors = value;
                NotifyOfPropertyChange(() => Errors);
                NotifyOfPropertyChange(() => HasErrors);
            }
        }

        public bool HasErrors => _errorDictionary.Any();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        /// <summary>
        /// Called by the HasErrors handlers set up in the constructor. An erroring child adds or
        /// overwrites its entry. A child that is now valid removes its entry only if one exists, so
        /// ErrorsChanged is not raised for a parameter that was never in error.
        /// </summary>
        public void RefreshError(string propertyName, SimpleParameterViewModel simpleParameterViewModel)
        {
            if (simpleParameterViewModel.HasErrors)
            {
                _errorDictionary[propertyName] = simpleParameterViewModel.Errors;
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
            else if (_errorDictionary.ContainsKey(propertyName))
            {
                _errorDictionary.Remove(propertyName);
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            }
            // Builds one line per entry as name, space, message. For example, a LossMin entry
            // "msg" and an Orl entry "bad" give "LossMin msg\nOrl bad".
            Errors = string.Join("\n", _errorDictionary.Select(keyValue => keyValue.Key + " " + keyValue.Value));

            // CanOk depends on HasErrors, so the dialog's OK availability is refreshed after every
            // change.
            NotifyOfPropertyChange(nameof(CanOk));
        }

        /// <summary>
        /// Derived from the error dictionary. The setter throws, so nothing may assign CanOk.
        /// </summary>
        public override bool CanOk { get => !HasErrors; set => throw new InvalidOperationException("Should not be here!"); }

        /// <summary>
        /// Every value is parsed with the invariant culture, so "1.5" parses but "1,5" throws a
        /// FormatException. Because parsing runs regardless of validation state, the call throws
        /// while any threshold text is not a number.
        /// </summary>
        public Result GetResult()
        {
            return new Result
            {
                Wavelength = Wavelength.StringValue.ToString(CultureInfo.InvariantCulture),
                OltsThreshold = new OltsThreshold
                {
                    LossThreshold = new ThresholdMinMax
                    {
                        Min = new Threshold { IsEnabled = LossMinEnabled, Value = double.Parse(LossMin.StringValue, CultureInfo.InvariantCulture) },
                        Max = new Threshold { IsEnabled = LossMaxEnabled, Value = double.Parse(LossMax.StringValue, CultureInfo.InvariantCulture) }
                    },
                    PowerThreshold = new ThresholdMinMax
                    {
                        Min = new Threshold { IsEnabled = PowerMinEnabled, Value = double.Parse(PowerMin.StringValue, CultureInfo.InvariantCulture) },
                        Max = new Threshold { IsEnabled = PowerMaxEnabled, Value = double.Parse(PowerMax.StringValue, CultureInfo.InvariantCulture) }
                    },
                    OrlThreshold = new Threshold() { IsEnabled = OrlEnabled, Value = double.Parse(Orl.StringValue, CultureInfo.InvariantCulture) },
                }
            };
        }

        /// <summary>
        /// Because this calls GetResult, reading it throws under the same parse failures.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                // A changed wavelength text returns true at once, without parsing any threshold.
                if (_initialWavelength != Wavelength.StringValue)
                    return true;

                var result = GetResult();

                // The outcome depends on OltsThreshold.Equals, applied to the newly built
                // threshold and the instance passed to the constructor.
                return !(result.OltsThreshold.Equals(_initialOltsThreshold));
            }
        }

        /// <summary>
        /// All parameters must exist before the subscriptions at the end are created, because both
        /// the validation lambdas and the handlers refer to the partner parameters.
        /// </summary>
        public EditOltsThresholdsDialogViewModel(string wavelength, OltsThreshold oltsThreshold, int focusColumnIndex) : base()
        {
            _initialWavelength = wavelength;
            _initialOltsThreshold = oltsThreshold;

            FocusColumnIndex = focusColumnIndex;

            // The wavelength is only required to be non-empty.
            Wavelength = new SimpleParameterViewModel
            {
                ParameterName = nameof(Wavelength),
                StringValue = wavelength,
                IsValid = (s) => !string.IsNullOrEmpty(s),
                WhyNotValid = (s) => Strings.IDS_Cannot_be_empty
            };
            
            // Valid when the text is a number no greater than LossMax. The comparison is skipped
            // while LossMax has errors, so invalid partner text is never parsed. For example,
            // LossMin "5" with LossMax "3" fails (5 <= 3 is false) and takes its message from
            // WhyGreaterThen; with LossMax "abc" in error, the same "5" passes.
            LossMin = new SimpleParameterViewModel
            {
                ParameterName = "Loss Min.",                
                StringValue = oltsThreshold.LossThreshold.Min.Value.ToString(CultureInfo.InvariantCulture),
                IsValid = (s) => SimpleParameterViewModel.IsDouble(s) && (LossMax.HasErrors || double.Parse(s, CultureInfo.InvariantCulture) <= double.Parse(LossMax.StringValue, CultureInfo.InvariantCulture)),
                WhyNotValid = (s) => SimpleParameterViewModel.IsDouble(s) ? SimpleParameterViewModel.WhyGreaterThen(LossMax.StringValue) : SimpleParameterViewModel.WhyNotDouble(s)
            };

            // Mirror of LossMin: valid when the text is a number at least as large as LossMin,
            // unless LossMin has errors.
            LossMax = new SimpleParameterViewModel
            {
                ParameterName = "Loss Max.",
                StringValue = oltsThreshold.LossThreshold.Max.Value.ToString(CultureInfo.InvariantCulture),
                IsValid = (s) => SimpleParameterViewModel.IsDouble(s) && (LossMin.HasErrors || double.Parse(s, CultureInfo.InvariantCulture) >= double.Parse(LossMin.StringValue, CultureInfo.InvariantCulture)),
                WhyNotValid = (s) => SimpleParameterViewModel.IsDouble(s) ? SimpleParameterViewModel.WhyLessThen(LossMin.StringValue) : SimpleParameterViewModel.WhyNotDouble(s)
            };

            // Same rule as LossMin, applied to the power pair.
            PowerMin = new SimpleParameterViewModel
            {
                ParameterName = "Power Min.",
                StringValue = oltsThreshold.PowerThreshold.Min.Value.ToString(CultureInfo.InvariantCulture),
                IsValid = (s) => SimpleParameterViewModel.IsDouble(s) && (PowerMax.HasErrors || double.Parse(s, CultureInfo.InvariantCulture) <= double.Parse(PowerMax.StringValue, CultureInfo.InvariantCulture)),
                WhyNotValid = (s) => SimpleParameterViewModel.IsDouble(s) ? SimpleParameterViewModel.WhyGreaterThen(PowerMax.StringValue) : SimpleParameterViewModel.WhyNotDouble(s)
            };

            // Same rule as LossMax, applied to the power pair.
            PowerMax = new SimpleParameterViewModel
            {
                ParameterName = "Power Max.",
                StringValue = oltsThreshold.PowerThreshold.Max.Value.ToString(CultureInfo.InvariantCulture),
                IsValid = (s) => SimpleParameterViewModel.IsDouble(s) && (PowerMin.HasErrors || double.Parse(s, CultureInfo.InvariantCulture) >= double.Parse(PowerMin.StringValue, CultureInfo.InvariantCulture)),
                WhyNotValid = (s) => SimpleParameterViewModel.IsDouble(s) ? SimpleParameterViewModel.WhyLessThen(PowerMin.StringValue) : SimpleParameterViewModel.WhyNotDouble(s)
            };

            // ORL has no partner, so any numeric text is valid.
            Orl = new SimpleParameterViewModel
            {
                ParameterName = "Orl",
                StringValue = oltsThreshold.OrlThreshold.Value.ToString(CultureInfo.InvariantCulture),
                IsValid = (s) => SimpleParameterViewModel.IsDouble(s),
                WhyNotValid = (s) => SimpleParameterViewModel.WhyNotDouble(s)
            };

            // Flags are copied through the property setters after the parameters exist, raising
            // change notifications as they go.
            LossMinEnabled = oltsThreshold.LossThreshold.Min.IsEnabled;
            LossMaxEnabled = oltsThreshold.LossThreshold.Max.IsEnabled;
            PowerMinEnabled = oltsThreshold.PowerThreshold.Min.IsEnabled;
            PowerMaxEnabled = oltsThreshold.PowerThreshold.Max.IsEnabled;
            OrlEnabled = oltsThreshold.OrlThreshold.IsEnabled;

            OkText = Languages.Strings.IDS_Ok;

            // Each HasErrors change goes to RefreshError under the parameter's own name. A text
            // change in one bound re-validates its partner, so raising LossMax from 3 to 6 while
            // LossMin is 5 clears LossMin's error. Without these partner handlers, a pair error
            // would stay until the flagged field itself was edited.
            _subscriptions = new[]
            {
                Wavelength.TrackProp().RegisterHandler(w => w.HasErrors, w => RefreshError(nameof(Wavelength), w)),
                LossMin.TrackProp().RegisterHandler(p => p.HasErrors, p => RefreshError(nameof(LossMin), p))
                                   .RegisterHandler(p => p.StringValue, p => LossMax.ValidateStringValue()),
                LossMax.TrackProp().RegisterHandler(p => p.HasErrors, p => RefreshError(nameof(LossMax), p))
                                   .RegisterHandler(p => p.StringValue, p => LossMin.ValidateStringValue()),
                PowerMin.TrackProp().RegisterHandler(p => p.HasErrors, p => RefreshError(nameof(PowerMin), p))
                                    .RegisterHandler(p => p.StringValue, p => PowerMax.ValidateStringValue()),
                PowerMax.TrackProp().RegisterHandler(p => p.HasErrors, p => RefreshError(nameof(PowerMax), p))
                                    .RegisterHandler(p => p.StringValue, p => PowerMin.ValidateStringValue()),
                Orl.TrackProp().RegisterHandler(p => p.HasErrors, p => RefreshError(nameof(Orl), p)),
            };
        }

        /// <summary>
        /// After this runs, error tracking and cross-validation between the pairs stop.
        /// </summary>
        public void Dispose()
        {
            foreach (var subscription in _subscriptions)
            {
                subscription.Dispose();
            }
            _subscriptions = null;
        }
    }
}
