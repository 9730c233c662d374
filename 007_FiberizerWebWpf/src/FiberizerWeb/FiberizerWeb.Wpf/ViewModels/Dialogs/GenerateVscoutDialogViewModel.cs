/*
 * A dialog view model that, for the selected OTDR, requests automatic SOR generation parameters
 * for each of its wavelengths from the current data store and snaps them to values the instrument
 * offers. The results are exposed as parallel arrays for binding. Otdrs and
 * SchemeDefinedWavelengths must be set before Initialize is called. Initialize picks the first
 * OTDR, subscribes so that every later SelectedOtdr change reruns RefreshMeasParams, and runs it
 * once. Dispose drops that subscription.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using SchemeEditor.ViewModels;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class GenerateVscoutDialogViewModel : NameActionDialogViewModel, IDisposable
    {
        public Guid SchemeId { get; set; }
        /// <summary>
        /// Matched by exact double equality, so a wavelength flags UsedInScheme only if it appears
        /// here with the identical value.
        /// </summary>
        public System.Collections.Generic.List<double> SchemeDefinedWavelengths { get; set; }
        /// <summary>
        /// Replaced as a whole on each refresh, with one entry per entry in the OTDR's Parameters,
        /// in that order.
        /// </summary>
        public OptimalSorGenParameters[] OptimalSorGenParametersArray { get; set; }

        public OtdrViewModel[] Otdrs
        {
            get { return _otdrs; }
            set
            {
                if (_otdrs == value)
                    return;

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

        public bool UiIsEnabled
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

        public OtdrWavelength[] Wavelengths
        {
            get { return _wavelengths; }
            set
            {
                // Arrays are compared by reference, so a new array with the same contents still
                // raises a change notification.
                if (_wavelengths == value)
                    return;

                _wavelengths = value;

                NotifyOfPropertyChange(() => Wavelengths);
            }
        }

        public double[] RefractiveIndices
        {
            get { return _refractiveIndices; }
            set
            {
                if (_refractiveIndices == value)
                    return;

                _refractiveIndices = value;

                NotifyOfPropertyChange(() => RefractiveIndices);
            }
        }

        public double[] BackscatterCoefficients
        {
            get { return _backscatterCoefficients; }
            set
            {
                if (_backscatterCoefficients == value)
                    return;

                _backscatterCoefficients = value;

                NotifyOfPropertyChange(() => BackscatterCoefficients);
            }
        }

        public int[] PulseWidths
        {
            get { return _pulseWidths; }
            set
            {
                if (_pulseWidths == value)
                    return;

                _pulseWidths = value;

                NotifyOfPropertyChange(() => PulseWidths);
            }
        }

        public double[] DistanceRanges
        {
            get { return _distanceRanges; }
            set
            {
                if (_distanceRanges == value)
                    return;

                _distanceRanges = value;

                NotifyOfPropertyChange(() => DistanceRanges);
            }
        }

        public double[] SamplingResolutions
        {
            get { return _samplingResolutions; }
            set
            {
                if (_samplingResolutions == value)
                    return;

                _samplingResolutions = value;

                NotifyOfPropertyChange(() => SamplingResolutions);
            }
        }

        public TimeSpan[] AveragingTimes
        {
            get { return _averagingTimes; }
            set
            {
                if (_averagingTimes == value)
                    return;

                _averagingTimes = value;

                NotifyOfPropertyChange(() => AveragingTimes);
            }
        }

        /// <summary>
        /// Returns this so creation can be chained. Otdrs must hold at least one item, or Otdrs[0]
        /// throws.
        /// </summary>
        public GenerateVscoutDialogViewModel Initialize()
        {
            base.Initialize();

            // Set before subscribing, so this assignment does not trigger the handler. The direct
            // call below performs the first load.
            SelectedOtdr = Otdrs[0];
            _subscription = this.TrackProp<GenerateVscoutDialogViewModel>()
                                .RegisterHandler(_ => _.SelectedOtdr, async _ => await RefreshMeasParams());
            // Not awaited, so Initialize returns before loading finishes, and an exception from
            // this first load is not observed here.
            RefreshMeasParams();
            return this;
        }

        public async Task RefreshMeasParams()
        {
            try
            {
                // Keeps the UI disabled while requests run. The finally block turns it back on,
                // even when a request fails.
                UiIsEnabled = false;

                var otdr = SelectedOtdr.Model;
                var dataStore = IoC.Get<DataStore>().Current;

                // Each wavelength stays paired with its own task, so results can be matched to
                // wavelengths after the parallel wait.
                var tasks = otdr.Parameters
                                .Select(p => p.Wavelength)
                                .Select(w => new
                                {
                                    Wavelength = w,
                                    Task = dataStore.GetAutomaticSorGenParameters(SchemeId, otdr.Id, w)
                                })
                                .ToArray();

                // If any request fails, this await throws and none of the properties below are
                // updated.
                await Task.WhenAll(tasks.Select(t => t.Task));
                // Result is read only after every task has completed, so it does not block.
                OptimalSorGenParametersArray = tasks.Select(t => GetOptimalSorGenParameters(otdr, t.Wavelength, t.Task.Result))
                                                    .ToArray();

                // All seven arrays come from the same source array, so index i in each refers to
                // the same wavelength.
                Wavelengths = OptimalSorGenParametersArray.Select(p => p.OtdrWavelength).ToArray();
                RefractiveIndices = OptimalSorGenParametersArray.Select(p => p.RefractiveIndex).ToArray();
                BackscatterCoefficients = OptimalSorGenParametersArray.Select(p => p.BackscatterCoefficient).ToArray();
                PulseWidths = OptimalSorGenParametersArray.Select(p => p.PulseWidth).ToArray();
                DistanceRanges = OptimalSorGenParametersArray.Select(p => p.DistanceRange).ToArray();
                SamplingResolutions = OptimalSorGenParametersArray.Select(p => p.SamplingResolution).ToArray();
                AveragingTimes = OptimalSorGenParametersArray.Select(p => p.AveragingTime).ToArray();
            }
            finally
            {
                UiIsEnabled = true;
            }
        }

        private OptimalSorGenParameters GetOptimalSorGenParameters(ApiOtdr apiOtdr, double wavelength, SorGenParameters sorGenParameters)
        {
            var mp = sorGenParameters.MeasurementParameters;
            var sp = sorGenParameters.SchemeParameters;
            // The distance range is snapped first because the sampling resolution is chosen from
            // the snapped value, not the requested one.
            var distanceRange = GetDistanceRange(apiOtdr, mp.DistanceRange);
            return new OptimalSorGenParameters
            {
                OtdrWavelength = new OtdrWavelength
                {
                    Wavelength = wavelength,
                    UsedInScheme = SchemeDefinedWavelengths.Contains(wavelength)
                },
                RefractiveIndex = GetRi(wavelength, sp.MeanRefractiveIndex),
                BackscatterCoefficient = GetBc(wavelength, sp.MeanBackscatterCoefficient),
                PulseWidth = GetPulseWidth(apiOtdr, mp.PulseWidth),
                DistanceRange = distanceRange,
                SamplingResolution = GetSamplingResolution(apiOtdr, distanceRange),
                AveragingTime = mp.AveragingTime
            };
        }

        /// <summary>
        /// Returns the first Lress entry that is nonzero and keeps the point count at or under the
        /// limit. The limit defaults to 300000 when the OTDR reports none. Example: a range of 100
        /// gives 100000 m; a resolution of 0.25 gives 400000 points and is skipped, while 0.5 gives
        /// 200000 and passes. If nothing passes, the last entry is used, and an empty Lress makes
        /// Last() throw.
        /// </summary>
        private static double GetSamplingResolution(ApiOtdr apiOtdr, double distanceRange)
        {
            double[] queryMatches;
            var maxPointsCount = apiOtdr.MaxNumberOfSamplingPoints ?? 300000;
            var distanceRangeMeters = distanceRange * 1000;
            queryMatches = apiOtdr.Lress
                                  .Where(lres => Tolerance < Math.Abs(lres))
                                  .Where(lres => distanceRangeMeters / lres <= maxPointsCount)
                                  .ToArray();
            return queryMatches.Length == 0 ? apiOtdr.Lress.Last() : queryMatches[0];
        }

        /// <summary>
        /// Scans Tps for the first entry not below the request, or takes the last entry if all are
        /// smaller. Example: with Tps {10, 30, 100}, a request of 50 stops at index 2 and gives
        /// 100, and a request of 500 runs to index 3 and also gives 100. An empty Tps indexes -1
        /// and throws.
        /// </summary>
        private static int GetPulseWidth(ApiOtdr apiOtdr, double pulseWidth)
        {
            var index = 0;
            for (; index < apiOtdr.Tps.Count && apiOtdr.Tps[index] < pulseWidth; index++) { }
            return apiOtdr.Tps[index < apiOtdr.Tps.Count ? index : index - 1];
        }

        /// <summary>
        /// The same scan as GetPulseWidth, applied to Lmaxs: it returns the first entry not below
        /// the request, otherwise the last one.
        /// </summary>
        private static double GetDistanceRange(ApiOtdr apiOtdr, double distanceRange)
        {
            var index = 0;
            for (; index < apiOtdr.Lmaxs.Count && apiOtdr.Lmaxs[index] < distanceRange; index++) { }
            return apiOtdr.Lmaxs[index < apiOtdr.Lmaxs.Count ? index : index - 1];
        }

        /// <summary>
        /// A refractive index further from zero than Tolerance is kept as given. A zero means
        /// unset, so the default for that exact wavelength is used, or 1.496 when no default is
        /// listed.
        /// </summary>
        private static double GetRi(double w, double ri)
        {
            if (Tolerance < Math.Abs(ri))
                return ri;

            if (!FiberWavelengthParametersViewModel.DefaultWavelengthToRefractiveIndex.TryGetValue(w, out var result))
                return 1.496;
            return result;
        }

        /// <summary>
        /// Works like GetRi: a nonzero coefficient is kept, otherwise the per-wavelength default is
        /// used, or -80 when none is listed.
        /// </summary>
        private static double GetBc(double w, double bc)
        {
            if (Tolerance < Math.Abs(bc))
                return bc;

            if (!FiberWavelengthParametersViewModel.DefaultWavelengthToBackscatterCoefficient.TryGetValue(w, out var result))
                return -80;
            return result;
        }

        private bool _uiIsEnabled = true;
        private OtdrViewModel[] _otdrs;
        private OtdrViewModel _selectedOtdr;
        private OtdrWavelength[] _wavelengths;
        private double[] _refractiveIndices;
        private double[] _backscatterCoefficients;
        private int[] _pulseWidths;
        private double[] _distanceRanges;
        private double[] _samplingResolutions;
        private TimeSpan[] _averagingTimes;
        private IDisposable _subscription;

        /// <summary>
        /// Values within 1e-5 of zero count as unset in GetRi and GetBc, and as unusable
        /// resolutions in GetSamplingResolution.
        /// </summary>
        const double Tolerance = 0.00001;

        /// <summary>
        /// Removes the SelectedOtdr handler so later selections no longer start a refresh. Setting
        /// the field to null makes repeated calls harmless.
        /// </summary>
        public void Dispose()
        {
            _subscription?.Dispose();
            _subscription = null;
        }
    }

    /// <summary>
    /// The snapped values for one wavelength of one OTDR, built in GetOptimalSorGenParameters and
    /// then split into the dialog's parallel arrays.
    /// </summary>
    public class OptimalSorGenParameters
    {
        public OtdrWavelength OtdrWavelength { get; set; }
        public double RefractiveIndex { get; set; }
        public double BackscatterCoefficient { get; set; }
        public int PulseWidth { get; set; }
        public double DistanceRange { get; set; }
        public double SamplingResolution { get; set; }
        public TimeSpan AveragingTime { get; set; }
    }
}
