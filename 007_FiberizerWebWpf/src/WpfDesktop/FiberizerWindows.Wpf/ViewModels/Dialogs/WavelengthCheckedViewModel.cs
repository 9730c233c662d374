/*
 * WavelengthCheckedViewModel pairs an OTDR wavelength with a checked flag and its parameter view
 * model. WavelengthMeasurementParametersViewModel sorts the OTDR's distance ranges, pulse widths
 * and non-zero sampling resolutions once. Each time a distance range is set, it recomputes the
 * offered resolutions and, when the current one is not among them, moves to the first. Errors are
 * not stored: they are recomputed from the current selections on every HasErrors or GetErrors
 * call, and the setters of the three checked selections raise ErrorsChanged so listeners ask
 * again. ToMeasurementParameters copies the selections out as they are.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using FiberizerWeb.LorvarelService;

namespace FiberizerWeb.ViewModels.Dialogs
{
    // A wavelength of an OTDR to measure on, with its measurement parameters.
    public class WavelengthCheckedViewModel : PropertyChangedBase
    {
        private bool _isChecked;

        public double Wavelength { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Setting the same value raises no change, so watchers of IsChecked run only on a
                // real toggle.
                if (_isChecked == value)
                    return;
                _isChecked = value;
                NotifyOfPropertyChange(() => IsChecked);
            }
        }

        public WavelengthMeasurementParametersViewModel WavelengthMeasurementParametersViewModel { get; set; }
    }

    // The measurement parameters of one wavelength, chosen among the OTDR's values: the sampling resolutions offered
    // follow the distance range (no more points than the OTDR takes).
    public class WavelengthMeasurementParametersViewModel : PropertyChangedBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// Doubles are compared within this margin rather than exactly.
        /// </summary>
        private const double Tolerance = 1e-5;
        private static readonly TimeSpan[] DefaultAveragingTimes =
            { TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(30), TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(3), TimeSpan.FromMinutes(10) };

        private readonly double[] _allSamplingResolutions;
        private readonly int _maxNumberOfSamplingPoints;
        /// <summary>
        /// Empty until the constructor sets the first distance range.
        /// </summary>
        private double[] _samplingResolutions = new double[0];
        private double _selectedDistanceRange;
        private int _selectedPulseWidth;
        private double _selectedSamplingResolution;
        private TimeSpan _selectedAveragingTime = DefaultAveragingTimes[0];

        public WavelengthMeasurementParametersViewModel(IEnumerable<double> distanceRanges, IEnumerable<double> samplingResolutions,
            IEnumerable<int> pulseWidths, int maxNumberOfSamplingPoints)
        {
            DistanceRanges = distanceRanges.OrderBy(x => x).ToArray();
            // Resolutions within Tolerance of zero are dropped, so the division by r when
            // filtering never divides by zero.
            _allSamplingResolutions = samplingResolutions.Where(r => Math.Abs(r) > Tolerance).OrderBy(x => x).ToArray();
            PulseWidths = pulseWidths.OrderBy(x => x).ToArray();
            _maxNumberOfSamplingPoints = maxNumberOfSamplingPoints;
            // Pulse width is set before distance range; the distance range setter fills
            // SamplingResolutions and selects its first entry. With no distance ranges the value
            // is 0, which lets every resolution through and is then flagged by Errors.
            SelectedPulseWidth = PulseWidths.FirstOrDefault();
            SelectedDistanceRange = DistanceRanges.FirstOrDefault();
        }

        public double[] DistanceRanges { get; }

        public int[] PulseWidths { get; }

        public TimeSpan[] AveragingTimes => DefaultAveragingTimes;

        // The resolutions that keep the number of points of the selected distance range within the OTDR's maximum.
        public double[] SamplingResolutions
        {
            get { return _samplingResolutions; }
            private set
            {
                _samplingResolutions = value;
                NotifyOfPropertyChange(() => SamplingResolutions);
            }
        }

        public double SelectedDistanceRange
        {
            get { return _selectedDistanceRange; }
            set
            {
                _selectedDistanceRange = value;
                // Points are value * 1000 / r: a range of 20 with resolution 0.5 gives 40000
                // points, offered only if the maximum is at least 40000.
                SamplingResolutions = _allSamplingResolutions.Where(r => value * 1000 / r <= _maxNumberOfSamplingPoints).ToArray();
                // The current resolution is kept if it is still offered; otherwise the first
                // offered one is taken, or 0 when none fit, which Errors then reports.
                if (!SamplingResolutions.Any(r => Math.Abs(r - _selectedSamplingResolution) < Tolerance))
                    SelectedSamplingResolution = SamplingResolutions.FirstOrDefault();
                NotifyOfPropertyChange(() => SelectedDistanceRange);
                // Only SelectedDistanceRange's errors are raised here; a replaced resolution
                // raises its own through its setter.
                OnErrorsChanged(nameof(SelectedDistanceRange));
            }
        }

        public int SelectedPulseWidth
        {
            get { return _selectedPulseWidth; }
            set
            {
                _selectedPulseWidth = value;
                NotifyOfPropertyChange(() => SelectedPulseWidth);
                OnErrorsChanged(nameof(SelectedPulseWidth));
            }
        }

        public double SelectedSamplingResolution
        {
            get { return _selectedSamplingResolution; }
            set
            {
                _selectedSamplingResolution = value;
                NotifyOfPropertyChange(() => SelectedSamplingResolution);
                OnErrorsChanged(nameof(SelectedSamplingResolution));
            }
        }

        /// <summary>
        /// Averaging time is never validated and raises no ErrorsChanged.
        /// </summary>
        public TimeSpan SelectedAveragingTime
        {
            get { return _selectedAveragingTime; }
            set
            {
                _selectedAveragingTime = value;
                NotifyOfPropertyChange(() => SelectedAveragingTime);
            }
        }

        // From the fibre type of the cable (its parameters at the nearest wavelength), when known.
        public double? RefractiveIndex { get; set; }

        public double? BackscatterCoefficient { get; set; }

        /// <summary>
        /// Recomputed on each read, not cached.
        /// </summary>
        public bool HasErrors => Errors().Any();

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public IEnumerable GetErrors(string propertyName)
        {
            // A null or empty name returns every current error message.
            return Errors().Where(e => string.IsNullOrEmpty(propertyName) || e.Key == propertyName).Select(e => e.Value).ToList();
        }

        private IEnumerable<KeyValuePair<string, string>> Errors()
        {
            if (!DistanceRanges.Any(x => Math.Abs(x - SelectedDistanceRange) < Tolerance))
                yield return new KeyValuePair<string, string>(nameof(SelectedDistanceRange), "The OTDR has no such distance range");
            // Pulse widths are integers, so they are matched exactly, unlike the doubles above and
            // below.
            if (!PulseWidths.Contains(SelectedPulseWidth))
                yield return new KeyValuePair<string, string>(nameof(SelectedPulseWidth), "The OTDR has no such pulse width");
            // Checked against the resolutions offered for the current distance range, not against
            // all the OTDR's resolutions.
            if (!SamplingResolutions.Any(x => Math.Abs(x - SelectedSamplingResolution) < Tolerance))
                yield return new KeyValuePair<string, string>(nameof(SelectedSamplingResolution), "No sampling resolution fits this distance range");
        }

        private void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }

        public void UpdateAllBindings()
        {
            // Refresh raises a change notification for every property at once.
            Refresh();
        }

        public MeasurementParameters ToMeasurementParameters()
        {
            // Copies the selections whether or not HasErrors is true.
            return new MeasurementParameters
            {
                DistanceRange = SelectedDistanceRange,
                PulseWidth = SelectedPulseWidth,
                SamplingResolution = SelectedSamplingResolution,
                AveragingTime = SelectedAveragingTime,
                RefractiveIndex = RefractiveIndex,
                BackscatterCoefficient = BackscatterCoefficient
            };
        }
    }
}
