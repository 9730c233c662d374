/*
 * Holds the measurement settings for one trace (wavelength, pulse width, distance range, sampling
 * resolution, averaging time, refractive index and backscatter coefficient) and keeps the
 * dependent choices consistent with each other. Initialize must run first. It builds the two
 * text-entry parameter view models and registers observers that turn valid text into numbers, copy
 * the selected wavelength into Wavelength, and re-pick the current value whenever a list of
 * choices is replaced. SetPossibleDistanceRangesAndResolutions fills the map from distance range
 * to allowed resolutions that the DistanceRange observer reads. Validation messages from the text
 * entries are collected for INotifyDataErrorInfo, and Dispose releases the observers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Caliburn.Micro;
using SchemeEditor.Infrastucture;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using SchemeEditor.Wpf.ViewModels;

namespace SchemeEditor.ViewModels
{
    /// <summary>
    /// Параметры для измерения одной трассы (длина волны и прочее)
    /// </summary>
    public class MeasurementParametersViewModel : PropertyChangedBase, INotifyDataErrorInfo, IDisposable
    {
        /// <summary>
        /// Absolute tolerance for comparing doubles. It is used to match a wavelength to the stored
        /// Wavelength, to drop zero resolutions, and to treat a mean value this close to zero as
        /// absent.
        /// </summary>
        private const double Tolerance = 1e-5;

        /// <summary>
        /// Observer registrations created by Initialize. Dispose iterates this array and then sets
        /// it to null, so Dispose needs Initialize to have run first.
        /// </summary>
        private IDisposable[] _subscriptions;
        
        /// <summary>
        /// Built by SetPossibleDistanceRangesAndResolutions and keyed by the exact distance range
        /// value. Until then it is null, and the DistanceRange observer leaves SamplingResolutions
        /// unchanged.
        /// </summary>
        private Dictionary<double, List<double>> _samplingResolutionsForDistanceRanges;
        /// <summary>
        /// Fixed choice list shared by all instances and exposed through AveragingTimes, from 5
        /// seconds up to 10 minutes.
        /// </summary>
        private static readonly TimeSpan[] _averagingTimes = { TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(3), TimeSpan.FromMinutes(10) };
        private SimpleParameterViewModel _refractiveIndexViewModel;
        /// <summary>
        /// Text-entry wrapper for RefractiveIndex. Its StringValue changes reach RefractiveIndex
        /// only when they pass validation.
        /// </summary>
        public SimpleParameterViewModel RefractiveIndexViewModel
        {
            get => _refractiveIndexViewModel;
            set
            {
                if (_refractiveIndexViewModel == value)
                {
                    return;
                }

                _refractiveIndexViewModel = value;
                NotifyOfPropertyChange(() => RefractiveIndexViewModel);
            }
        }

        private SimpleParameterViewModel _backscatterCoefficientViewModel;

        public SimpleParameterViewModel BackscatterCoefficientViewModel
        {
            get => _backscatterCoefficientViewModel;
            set
            {
                if (_backscatterCoefficientViewModel == value)
                {
                    return;
                }

                _backscatterCoefficientViewModel = value;
                NotifyOfPropertyChange(() => BackscatterCoefficientViewModel);
            }
        }

        private bool _isSetAutomatically;

        [Persistent]
        public bool IsSetAutomatically
        {
            get => _isSetAutomatically;
            set
            {
                if (_isSetAutomatically == value)
                {
                    return;
                }

                _isSetAutomatically = value;
                NotifyOfPropertyChange(() => IsSetAutomatically);
                // IsSetManually is derived from the same field, so it must be announced here as
                // well or bindings to it would not refresh.
                NotifyOfPropertyChange(() => IsSetManually);
            }
        }

        public bool IsSetManually
        {
            get => !_isSetAutomatically;
            set => IsSetAutomatically = !value;
        }

        public double[] SchemeDefinedWavelengths { get; set; }

        private OtdrWavelength[] _wavelengths;

        public OtdrWavelength[] Wavelengths
        {
            get => _wavelengths;
            set
            {
                if (_wavelengths == value)
                {
                    return;
                }

                _wavelengths = value;
                NotifyOfPropertyChange(() => Wavelengths);
            }
        }

        /// <summary>
        /// Длина волны для измерения.
        /// </summary>
        [Persistent]
        public double Wavelength { get; set; }

        private OtdrWavelength _selectedWavelength;

        /// <summary>
        /// Has no equality check, so every assignment notifies. The observer set up in Initialize
        /// then copies the non-null selection's Wavelength into the persisted Wavelength value.
        /// </summary>
        public OtdrWavelength SelectedWavelength
        {
            get => _selectedWavelength;
            set
            {
                _selectedWavelength = value;
                NotifyOfPropertyChange(() => SelectedWavelength);
            }
        }

        private List<int> _pulseWidths;

        public List<int> PulseWidths
        {
            get => _pulseWidths;
            set
            {
                if (_pulseWidths == value)
                {
                    return;
                }

                _pulseWidths = value;
                NotifyOfPropertyChange(() => PulseWidths);
            }
        }

        /// <summary>
        /// These are defaults before any choice lists are loaded: pulse width 5, distance range 20,
        /// resolution 0.32 and averaging 5 s. The list observers replace a value the new list does
        /// not contain.
        /// </summary>
        private int _pulseWidth = 5;

        [Persistent]
        public int PulseWidth
        {
            get => _pulseWidth;
            set
            {
                _pulseWidth = value;
                NotifyOfPropertyChange(() => PulseWidth);
            }
        }

        /// <summary>
        /// The full pulse width list that RefreshPulseWidthsBasedOnDistanceRange trims. It must be
        /// set before that call.
        /// </summary>
        public List<int> InitialPulseWidths { get; set; }

        public List<double> DistanceRanges
        {
            get => _distanceRanges;
            set
            {
                if (_distanceRanges == value)
                {
                    return;
                }

                _distanceRanges = value;
                NotifyOfPropertyChange(() => DistanceRanges);
            }
        }

        private double _distanceRange = 20;

        [Persistent]
        public double DistanceRange
        {
            get => _distanceRange;
            set
            {
                _distanceRange = value;
                NotifyOfPropertyChange(() => DistanceRange);
            }
        }

        public List<double> SamplingResolutions
        {
            get => _samplingResolutions;
            set
            {
                if (_samplingResolutions == value)
                {
                    return;
                }

                _samplingResolutions = value;
                NotifyOfPropertyChange(() => SamplingResolutions);
            }
        }

        private double _samplingResolution = 0.32;

        [Persistent]
        public double SamplingResolution
        {
            get => _samplingResolution;
            set
            {
                _samplingResolution = value;
                NotifyOfPropertyChange(() => SamplingResolution);
            }
        }

        private TimeSpan _averagingTime = TimeSpan.FromSeconds(5);

        public TimeSpan[] AveragingTimes => _averagingTimes;

        [Persistent]
        public TimeSpan AveragingTime
        {
            get => _averagingTime;
            set
            {
                _averagingTime = value;
                NotifyOfPropertyChange(() => AveragingTime);
            }
        }

        /// <summary>
        /// These values seed the text entries in Initialize. After that they are updated only from
        /// text that passes validation.
        /// </summary>
        [Persistent]
        public double RefractiveIndex { get; set; } = 1.496;

        [Persistent]
        public double BackscatterCoefficient { get; set; } = -80;

        private List<double> _distanceRanges;
        private List<double> _samplingResolutions;

        public MeasurementParametersViewModel Initialize()
        {
            // Shown with four decimals in invariant culture, so 1.496 becomes "1.4960". Text is
            // accepted only if it is a positive number within the range 1.2 to 2.
            RefractiveIndexViewModel = new SimpleParameterViewModel
            {
                ParameterName = "RefractiveIndex",
                StringValue = RefractiveIndex.ToString("F4", CultureInfo.InvariantCulture),
                IsValid = s => SimpleParameterViewModel.IsPositiveDouble(s) &&
                               SimpleParameterViewModel.IsInRanges(s, 1.2, 2),
                WhyNotValid = s => !SimpleParameterViewModel.IsPositiveDouble(s) ?
                    SimpleParameterViewModel.WhyNotPositiveDouble(s) :
                    SimpleParameterViewModel.WhyNotInRanges(s, 1.2, 2)
            };

            // Shown with one decimal, so -80 becomes "-80.0". Any number within the range -90 to
            // -50 is accepted.
            BackscatterCoefficientViewModel = new SimpleParameterViewModel
            {
                ParameterName = "BackscatterCoefficient",
                StringValue = BackscatterCoefficient.ToString("F1", CultureInfo.InvariantCulture),
                    IsValid = s => SimpleParameterViewModel.IsDouble(s) &&
                                   SimpleParameterViewModel.IsInRanges(s, -90, -50),
                WhyNotValid = s => !SimpleParameterViewModel.IsDouble(s) ?
                    SimpleParameterViewModel.WhyNotDouble(s) :
                    SimpleParameterViewModel.WhyNotInRanges(s, -90, -50)
            };

            _subscriptions = new IDisposable[]
            {
                RefractiveIndexViewModel.TrackProp()
                                  .RegisterHandler(ri => ri.StringValue,
                                      ri =>
                                      {
                                          // The error state is refreshed before the value. Invalid
                                          // text records its message and leaves RefractiveIndex at
                                          // its last valid value.
                                          RefreshError(nameof(RefractiveIndex), ri);
                                          if (!ri.HasErrors)
                                          {
                                              RefractiveIndex = SimpleParameterViewModel.GetDouble(ri.StringValue);
                                          }
                                      }),

                BackscatterCoefficientViewModel.TrackProp()
                                  .RegisterHandler(bc => bc.StringValue, bc =>
                                  {
                                      RefreshError(nameof(BackscatterCoefficient), bc);
                                      if (!bc.HasErrors)
                                      {
                                          BackscatterCoefficient = SimpleParameterViewModel.GetDouble(bc.StringValue);
                                      }
                                  }),

                this.TrackProp()
                                  .RegisterHandler(_ => SelectedWavelength, _ =>
                                  {
                                      if (SelectedWavelength != null)
                                      {
                                          Wavelength = SelectedWavelength.Wavelength;
                                      }
                                  })
                                  .RegisterHandler(_ => Wavelengths, _ =>
                                  {
                                      // Wavelengths used by the scheme are preferred, and the
                                      // current Wavelength is kept if one of them matches within
                                      // Tolerance; otherwise the first candidate is chosen. For
                                      // example, with 1310 (unused) and 1550 (used) and Wavelength
                                      // 1310, only {1550} is searched, so 1550 is selected.
                                      // Wavelengths must be non-empty because First is called.
                                      var wavelengths = Wavelengths.Where(w => w.UsedInScheme).ToArray();
                                      var searchFrom = wavelengths.Any() ? wavelengths : Wavelengths;
                                      SelectedWavelength = searchFrom.FirstOrDefault(w => Math.Abs(w.Wavelength - Wavelength) < Tolerance) ?? searchFrom.First();
                                  })
                                  .RegisterHandler(_ => PulseWidths, _ =>
                                  {
                                      // The current pulse width is kept if it is still offered;
                                      // otherwise the first entry is taken, so the new list must
                                      // be non-empty.
                                      PulseWidth = PulseWidths.Contains(PulseWidth) ? PulseWidth : PulseWidths[0];
                                  })
                                  .RegisterHandler(_ => DistanceRanges, _ =>
                                  {
                                      // Exact double comparison is used here. A range not found in
                                      // the new list falls back to its first entry, which then
                                      // drives the resolution lookup below.
                                      DistanceRange = DistanceRanges.Contains(DistanceRange) ? DistanceRange : DistanceRanges[0];
                                  })
                                  .RegisterHandler(_ => (object)DistanceRange, _ =>
                                  {       //при изменении DistanceRange подгружаем список возможных SamplingResolution

                                      // Comparing the null-conditional lookup with true makes this
                                      // a no-op before the map is built or when the range has no
                                      // entry, and the old resolution list stays in place.
                                      if (_samplingResolutionsForDistanceRanges?.TryGetValue(DistanceRange, out var resolutions) == true)
                                      {
                                          SamplingResolutions = resolutions;
                                      }

                                  })
                                  .RegisterHandler(_ => SamplingResolutions, _ =>
                                  {
                                      // Any new resolution list resets the selection to its first
                                      // entry, discarding the previous choice.
                                      SamplingResolution = SamplingResolutions[0];
                                  })
            };

            // Returns the same instance so construction and initialization can be chained.
            return this;
        }

        /// <summary>
        /// For each target, picks the first offered value at or above it, or the last entry when
        /// all are smaller; this is the nearest larger value only if the list is ascending. For
        /// example, PulseWidths {10, 30, 100, 300, 1000} with target 200 stops at index 3 and gives
        /// 300. A target of 5000 runs to index 5, which equals Count, so index - 1 gives 1000. Null
        /// or empty lists are skipped.
        /// </summary>
        public void SetPulseWidthAndDistanceRange(double pulseWidth = 300,  double distanceRange = 80)
        {
            if (PulseWidths?.Count > 0)
            {
                var index = 0;
                for (; index < PulseWidths.Count; index++)
                {
                    if (PulseWidths[index] >= pulseWidth)
                    {
                        break;
                    }
                }

                PulseWidth = PulseWidths[index < PulseWidths.Count ? index : index - 1];
            }
                
            if (DistanceRanges?.Count > 0)
            {
                var index = 0;
                for (; index < DistanceRanges.Count; index++)
                {
                    if (DistanceRanges[index] >= distanceRange)
                    {
                        break;
                    }
                }

                DistanceRange = DistanceRanges[index < DistanceRanges.Count ? index : index - 1];
            }
        }

        public void RefreshPulseWidthsBasedOnDistanceRange()
        {
            //отсекаем возможные ширины импульса,
            //исходя из предварительно подобранного диапазона расстояний
            var initialPulseWidths = InitialPulseWidths;
            // The bound is 5% above the last initial width, truncated to int, and the loop stops
            // at the first width that exceeds it. For {10, 30, 100, 300, 1000} the bound is 1050,
            // nothing exceeds it, and index ends at Count.
            int lowBoundByDistanceRange = (int)(initialPulseWidths.Last() * 1.05);
            int index = 0;
            for (; index < initialPulseWidths.Count; index++)
            {
                if (lowBoundByDistanceRange < initialPulseWidths[index])
                {
                    break;
                }
            }

            // The pulse width limit grows linearly with DistanceRange: a range of 20 gives
            // 20·10⁴/79 ≈ 2531.6, and a range of 2 gives ≈ 253.2.
            double upBoundPulseWidth = DistanceRange * 1e4 / 79;
            int maxIndex = 0;
            for (; maxIndex < index; maxIndex++)
            {
                if (upBoundPulseWidth < initialPulseWidths[maxIndex])
                {
                    break;
                }
            }

            int upBoundPulseIndex = maxIndex;
            
            // Keeps the widths before the first one above the limit. With a limit of 253.2 and the
            // list above, maxIndex stops at 3 and PulseWidths becomes {10, 30, 100}. The
            // PulseWidths observer then keeps PulseWidth only if it is still present.
            this.PulseWidths = new List<int>(initialPulseWidths.Take(upBoundPulseIndex));
        }

        public void SetPossibleDistanceRangesAndResolutions(int maxPointsCount)
        {
            // Zero resolutions are dropped so the division below never divides by zero.
            var validLress = SamplingResolutions.Where(r => Math.Abs(r) > Tolerance).ToArray();

            // A resolution r is allowed for a range when range·1000/r points fit within
            // maxPointsCount. For example, range 20 with maxPointsCount 64000 keeps 0.32 (62500
            // points) but drops 0.16 (125000 points). Ranges with no allowed resolution are
            // removed, and a repeated range value would make ToDictionary throw.
            _samplingResolutionsForDistanceRanges = DistanceRanges.Select(distanceRange => new
                {
                    DistanceRange = distanceRange,
                    Resolutions = new List<double>(validLress.Where(r => distanceRange*1e3/r <= maxPointsCount))
                }).Where(x => x.Resolutions.Count > 0)
                .ToDictionary(x => x.DistanceRange, x => x.Resolutions);

            // If no range fits, the first range is kept with only the last entry of the original
            // resolution list, so the map is never empty.
            if (_samplingResolutionsForDistanceRanges.Count == 0)
            {
                _samplingResolutionsForDistanceRanges[DistanceRanges[0]] = new List<double>
                {
                    SamplingResolutions.Last()
                };
            }
            
            // Narrows DistanceRanges to the kept keys. The indexer on the next line throws unless
            // the current DistanceRange is one of them.
            DistanceRanges = new List<double>(_samplingResolutionsForDistanceRanges.Keys);
            SamplingResolutions = _samplingResolutionsForDistanceRanges[DistanceRange];
        }

        /// <summary>
        /// Snaps the pulse width and range to offered values, sets the averaging time and resets
        /// the resolution to the first offered entry. The index and coefficient are written as text
        /// into the entry view models, so they pass through the same validation and observers as
        /// user input.
        /// </summary>
        public void ApplyOptimalParameters(double pulseWidth, double distanceRange, TimeSpan averagingTime, 
            double meanBackscatterCoefficient, double meanRefractiveIndex)
        {
            SetPulseWidthAndDistanceRange(pulseWidth, distanceRange);
            AveragingTime = averagingTime;
            SamplingResolution = SamplingResolutions[0];

            // Means are used only when both are non-zero. Otherwise the per-wavelength defaults
            // are looked up by exact Wavelength key, and a wavelength with no entry leaves the
            // current text unchanged.
            if (Tolerance < Math.Abs(meanBackscatterCoefficient) && Tolerance < Math.Abs(meanRefractiveIndex))
            {
                // Rounds to the display precision, so 1.46789 becomes "1.4679".
                RefractiveIndexViewModel.StringValue = meanRefractiveIndex.ToString("F4", CultureInfo.InvariantCulture);
                BackscatterCoefficientViewModel.StringValue = meanBackscatterCoefficient.ToString("F1", CultureInfo.InvariantCulture);
            }
            else
            {
                if (FiberWavelengthParametersViewModel.DefaultWavelengthToRefractiveIndex.TryGetValue(Wavelength, out var assignRefractiveIndex))
                {
                    RefractiveIndexViewModel.StringValue = assignRefractiveIndex.ToString("F4", CultureInfo.InvariantCulture);
                }

                if (FiberWavelengthParametersViewModel.DefaultWavelengthToBackscatterCoefficient.TryGetValue(Wavelength, out var assignBackscatterCoeff))
                {
                    BackscatterCoefficientViewModel.StringValue = assignBackscatterCoeff.ToString("F1", CultureInfo.InvariantCulture);
                }
            }
        }

        #region INotifyDataErrorInfo

        /// <summary>
        /// Maps a property name to its latest message; only names that currently have an error have
        /// entries.
        /// </summary>
        private readonly Dictionary<string, string> _errors = new Dictionary<string, string>();

        public IEnumerable GetErrors(string propertyName)
        {
            // A null or empty name returns every message, as INotifyDataErrorInfo expects for
            // errors on the whole object.
            if (string.IsNullOrEmpty(propertyName))
                return _errors.Values;
            return _errors.TryGetValue(propertyName, out string error) ? new[] { error } : new string[0];
        }

        private string _Errors;

        /// <summary>
        /// One-line-per-entry summary of all errors. HasErrors is derived from _errors and has no
        /// notification of its own, so it is announced only when this text actually changes.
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
        
        public bool HasErrors => _errors.Any();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Copies the wrapper's message in, or removes the stale entry, and raises ErrorsChanged
        /// only when an entry is written or removed. It then rebuilds the summary as "Name message"
        /// lines, for example "RefractiveIndex" followed by the wrapper's message.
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

            Errors = string.Join("\n", _errors.Select(keyValue => $"{keyValue.Key} {keyValue.Value}"));
        }

        #endregion
        #region IDisposable

            /// <summary>
            /// Disposes each observer registration created by Initialize.
            /// </summary>
            public void Dispose()
        {
            foreach (var subscription in _subscriptions)
            {
                subscription.Dispose();
            }

            _subscriptions = null;
        }

        #endregion
    }

    /// <summary>
    /// A wavelength offered for measurement. UsedInScheme narrows the candidates when Wavelengths
    /// is replaced.
    /// </summary>
    public class OtdrWavelength
    {
        public double Wavelength { get; set; }

        public bool UsedInScheme { get; set; }
    }


}
