/*
 * Drives a dialog that sets up SOR generation. It fills the measurement choices from the chosen
 * OTDR and, when a file id is set, asks the service for optimal parameters for each OTDR and
 * wavelength pair, caching each answer. Changes to the OTDR or wavelength are pushed into a
 * subject, throttled, and handled on the dispatcher. The handler updates the end-to-end length and
 * loss, and DoAutomaticSelection later applies the cached values. Initialize needs Otdrs and
 * MeasurementParameters already set, and Dispose releases every subscription it made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerShared;
using SchemeEditor.ViewModels;
using Fiberizer.Common;
using FiberizerApi.Shared.Models;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using PropertyObserver = Brasazo.SharedCommons.Mvvm.PropertyObserver;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class GenerateSorDialogViewModel : NameActionDialogViewModel, IDisposable
    {
        /// <summary>
        /// Holds service results keyed by OTDR id and wavelength, so returning to an earlier pair
        /// needs no new call. Only UpdateBestParametersFromService adds entries, nothing removes
        /// them, and DoAutomaticSelection reads them.
        /// </summary>
        private readonly Dictionary<OtdrIdAndWavelength, SorGenParameters> _optimalSorGenParametersCache = new Dictionary<OtdrIdAndWavelength, SorGenParameters>();
        /// <summary>
        /// Subscriptions made once in Initialize that live until Dispose.
        /// </summary>
        private List<IDisposable> _mainSubscriptions = new List<IDisposable>(5);
        /// <summary>
        /// Subscriptions tied to the current OTDR, rebuilt on each OTDR change.
        /// </summary>
        private List<IDisposable> _additionalSubscriptions = new List<IDisposable>(1);
        private bool _selectBestParametersPanelIsEnabled = true;
        private bool _uiIsEnabled = true;

        public Guid FileId { get; set; }

        public bool SelectBestParametersPanelIsEnabled
        {
            get { return _selectBestParametersPanelIsEnabled; }

            set
            {
                if (_selectBestParametersPanelIsEnabled == value)
                    return;

                _selectBestParametersPanelIsEnabled = value;
                NotifyOfPropertyChange(() => SelectBestParametersPanelIsEnabled);
            }
        }

        public Boolean UiIsEnabled
        {
            get { return _uiIsEnabled; }

            set
            {
                if (_uiIsEnabled == value)
                    return;

                _uiIsEnabled = value;
                NotifyOfPropertyChange(() => UiIsEnabled);
            }
        }

        /// <summary>
        /// Needs at least one OTDR, because Otdrs[0] throws on an empty array. Returns this so the
        /// call can be chained after construction.
        /// </summary>
        public GenerateSorDialogViewModel Initialize()
        {
            base.Initialize();

            SelectedOtdr = Otdrs[0];
            // Runs once here for the first OTDR; the SelectedOtdr handler registered below covers
            // later selections.
            UpdateMeasurementParametersBasedOnSelectedOtdr();

            // Service lookups need a file to work against, so with an empty id the cache stays
            // empty and none of these handlers exist.
            if (FileId != Guid.Empty)
            {
                _delayedServiceCallSubject = new Subject<DateTime>();

                // Tracks the MeasurementParameters instance present now, so a later replacement of
                // that property is not observed.
                _mainSubscriptions.Add(PropertyObserver.CompositionObserver
                    .TrackProp(MeasurementParameters)
                    .RegisterHandler(mp => mp.SelectedWavelength, _ => _delayedServiceCallSubject.OnNext(DateTime.Now)));

                _mainSubscriptions.Add(PropertyObserver.CompositionObserver
                    .TrackProp(this)
                    .RegisterHandler(gsdvm => gsdvm.SelectedOtdr, _ => _delayedServiceCallSubject.OnNext(DateTime.Now)));

                // Throttle emits only after 50 ms without a new value, so an OTDR change and the
                // wavelength change it causes collapse into one lookup. It emits on a timer
                // thread, so ObserveOnDispatcher moves the call back to the UI thread that owns
                // these properties.
                _mainSubscriptions.Add(SubscribeOnDispatcher(_delayedServiceCallSubject
                    .AsObservable()
                    .Throttle(TimeSpan.FromMilliseconds(50)), UpdateBestParametersFromService));

                // Seeds one value so the first lookup runs without waiting for user input.
                _delayedServiceCallSubject.OnNext(DateTime.Now);
            }

            _mainSubscriptions.Add(PropertyObserver.CompositionObserver
                .TrackProp(this)
                .RegisterHandler(gsdvm => gsdvm.SelectedOtdr, _ => UpdateMeasurementParametersBasedOnSelectedOtdr()));

            // Keeps OK enabled only while the measurement parameters pass validation.
            _mainSubscriptions.Add(PropertyObserver.CompositionObserver
                .TrackProp(MeasurementParameters)
                .RegisterHandler(mp => mp.HasErrors, mp => CanOk = !mp.HasErrors));

            return this;
        }

        /// <summary>
        /// Subscribe takes a plain callback, so the async lambda is not awaited by the observable:
        /// each value starts onNext without waiting for an earlier call to finish.
        /// </summary>
        private static IDisposable SubscribeOnDispatcher<T>(IObservable<T> observable, Func<Task> onNext)
        {
            return observable.ObserveOnDispatcher().Subscribe(async _ =>
            {
                await onNext();
            });
        }

        /// <summary>
        /// The subject exists only when Initialize ran with a non-empty FileId, hence the
        /// null-conditional.
        /// </summary>
        public void Dispose()
        {
            _mainSubscriptions.ForEach(s => s.Dispose());
            _additionalSubscriptions.ForEach(s => s.Dispose());

            _mainSubscriptions = null;
            _additionalSubscriptions = null;

            _delayedServiceCallSubject?.Dispose();
        }

        /// <summary>
        /// Disables the UI and OK while the lookup runs. The finally block re-enables the UI and
        /// sets OK from validation rather than forcing it true. When the call fails, the error is
        /// logged, the end-to-end values stay as they were, and nothing is cached, so the next
        /// change tries again.
        /// </summary>
        private async Task UpdateBestParametersFromService()
        {
            try
            {
                CanOk = UiIsEnabled = false;

                var key = new OtdrIdAndWavelength
                {
                    OtdrId = SelectedOtdr.Id,
                    Wavelength = MeasurementParameters.Wavelength
                };

                SorGenParameters optimalSorGenParameters;
                if (!_optimalSorGenParametersCache.TryGetValue(key, out optimalSorGenParameters))
                {
                    var apiService = IoC.Get<DataStore>();
                    optimalSorGenParameters = await apiService.Current.GetAutomaticSorGenParameters(FileId, key.OtdrId, key.Wavelength);

                    // Stored only after the call succeeds.
                    _optimalSorGenParametersCache[key] = optimalSorGenParameters;
                }

                var sgp = optimalSorGenParameters.SchemeParameters;
                EndToEndLength = sgp.EndToEndLengthInKm;
                EndToEndLoss = sgp.EndToEndLoss;
            }
            catch (Exception ex)
            {
                IoC.Get<IApplicationLogger>().Error(ex, $"failed to tune best parameters");
            }
            finally
            {
                UiIsEnabled = true;
                CanOk = !MeasurementParameters.HasErrors;
            }
        }

        /// <summary>
        /// Reads the cache with the indexer. If no lookup for the current pair has finished,
        /// because FileId is empty, the call is pending or it failed, a KeyNotFoundException is
        /// caught and logged, and no parameters change.
        /// </summary>
        public void DoAutomaticSelection()
        {
            try
            {
                var optimalSorGenParameters = _optimalSorGenParametersCache[new OtdrIdAndWavelength
                {
                    OtdrId = SelectedOtdr.Id,
                    Wavelength = MeasurementParameters.Wavelength
                }];

                var mp = optimalSorGenParameters.MeasurementParameters;
                var sgp = optimalSorGenParameters.SchemeParameters;

                MeasurementParameters.ApplyOptimalParameters(
                    mp.PulseWidth, 
                    mp.DistanceRange,
                    mp.AveragingTime,
                    sgp.MeanBackscatterCoefficient,
                    sgp.MeanRefractiveIndex
                );
            }
            catch (Exception ex)
            {
                IoC.Get<IApplicationLogger>().Error(ex, $"failed to do automatic selection");
            }
        }

        /// <summary>
        /// Cache key. Equals treats wavelengths as the same when they differ by less than 0.000001;
        /// for example, 1550 and 1550.0000005 match for the same OTDR.
        /// </summary>
        private struct OtdrIdAndWavelength : IEquatable<OtdrIdAndWavelength>
        {
            public Guid OtdrId { get; set; }
            public Double Wavelength { get; set; }

            public override Int32 GetHashCode()
            {
                // unchecked lets the multiplications wrap on overflow instead of throwing in a
                // checked build.
                unchecked
                {
                    Int32 hash = 13;
                    // Folds both fields into one value: 13*7 = 91, plus the id hash, then times 7
                    // plus the wavelength hash, which gives 637 + 7*idHash + wavelengthHash.
                    hash = (hash*7) + OtdrId.GetHashCode();
                    hash = (hash*7) + Wavelength.GetHashCode();

                    return hash;
                }
            }

            public Boolean Equals(OtdrIdAndWavelength other)
            {
                if (OtdrId != other.OtdrId)
                    return false;

                return Math.Abs(Wavelength - other.Wavelength) < 0.000001;
            }

            public override Boolean Equals(Object obj)
            {
                // Boxed values of any other type, and null, compare as unequal.
                return obj is OtdrIdAndWavelength && Equals((OtdrIdAndWavelength) obj);
            }
        }

        public Double EndToEndLength
        {
            get { return _endToEndLength; }

            set
            {
                if (_endToEndLength.Equals(value))
                    return;

                _endToEndLength = value;
                NotifyOfPropertyChange(() => EndToEndLength);
            }
        }

        public Double EndToEndLoss
        {
            get { return _endToEndLoss; }

            set
            {
                if (_endToEndLoss.Equals(value))
                    return;

                _endToEndLoss = value;
                NotifyOfPropertyChange(() => EndToEndLoss);
            }
        }

        public MeasurementParametersViewModel MeasurementParameters
        {
            get { return _measurementParameters; }

            set
            {
                if (_measurementParameters == value)
                    return;

                _measurementParameters = value;
                NotifyOfPropertyChange(() => MeasurementParameters);
            }
        }

        public OtdrViewModel[] Otdrs
        {
            get { return _otdrs; }

            set
            {
                if (_otdrs == value)
                {
                    return;
                }

                _otdrs = value;
                NotifyOfPropertyChange(() => Otdrs);
            }
        }

        public OtdrViewModel SelectedOtdr
        {
            get { return _selectedOtdr; }

            set
            {
                if (_selectedOtdr == value)
                    return;

                _selectedOtdr = value;
                NotifyOfPropertyChange(() => SelectedOtdr);
            }
        }

        /// <summary>
        /// Rebuilds the measurement choices from the selected OTDR's model. Each wavelength the
        /// OTDR supports is marked by whether the scheme already defines it. InitialPulseWidths and
        /// PulseWidths get the same array.
        /// </summary>
        private void UpdateMeasurementParametersBasedOnSelectedOtdr()
        {
            var otdr = SelectedOtdr.Model;
            var schemeDefinedWavelengths = MeasurementParameters.SchemeDefinedWavelengths;

            MeasurementParameters.Wavelengths = otdr.Parameters.Select(p => p.Wavelength)
                .Select(w => new OtdrWavelength { Wavelength = w, UsedInScheme = schemeDefinedWavelengths.Contains(w) })
                .ToArray();

            MeasurementParameters.DistanceRanges = otdr.Lmaxs;
            MeasurementParameters.SamplingResolutions = otdr.Lress;
            MeasurementParameters.InitialPulseWidths = MeasurementParameters.PulseWidths = otdr.Tps;

            // Drops the previous OTDR's distance-range handler so it does not keep firing after
            // the switch.
            if (_additionalSubscriptions.Count != 0)
            {
                _additionalSubscriptions.ForEach(s => s.Dispose());
                _additionalSubscriptions.Clear();
            }

            // Only OTDRs whose model is not real recompute pulse widths when the distance range
            // changes.
            if (!SelectedOtdr.Model.IsReal)
            {
                _additionalSubscriptions.Add(PropertyObserver.CompositionObserver
                    .TrackProp(MeasurementParameters)
                    .RegisterHandler(mp => mp.DistanceRange, mp => mp.RefreshPulseWidthsBasedOnDistanceRange()));
            }

            // Needs MaxNumberOfSamplingPoints to have a value, because reading .Value on an empty
            // nullable throws InvalidOperationException.
            MeasurementParameters.SetPossibleDistanceRangesAndResolutions(_selectedOtdr.Model.MaxNumberOfSamplingPoints.Value);
        }

        private Double _endToEndLength;
        private Double _endToEndLoss;
        private MeasurementParametersViewModel _measurementParameters;
        private OtdrViewModel[] _otdrs;
        private OtdrViewModel _selectedOtdr;
        /// <summary>
        /// Stays null when FileId is empty, because Initialize creates it only for a set file.
        /// </summary>
        private Subject<DateTime> _delayedServiceCallSubject;
    }
}
