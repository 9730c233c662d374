/*
 * Wraps the OTDR and OLTS threshold checkers so views can react to settings changes. Each wrapper
 * subscribes to the settings' PropertyChanged and, on any change, assigns a fresh object to its
 * update property. Bindings that include that property then re-evaluate pass/fail, because the new
 * instance always differs from the old one. Pass/fail questions are forwarded unchanged to the
 * wrapped checker.
 */
using Caliburn.Micro;
using Brasazo.SorExaminer.EventsTable;

namespace FiberizerWeb.Infrastructure
{
    // OTDR pass/fail by the user's thresholds; ThresholdUpdated changes whenever the settings do.
    public class NotifyOtdrThresholdChecker : PropertyChangedBase, INotifyOtdrThresholdChecker
    {
        private readonly OtdrThresholdChecker _checker;
        private object _thresholdUpdated;

        public NotifyOtdrThresholdChecker(UserCloudSettings settings)
        {
            _checker = new OtdrThresholdChecker(settings);
            // Every settings property raises this, not only thresholds. The handler keeps this
            // wrapper referenced from the settings for as long as they live.
            settings.PropertyChanged += (sender, args) => ThresholdUpdated = new object();
        }

        public IOtdrThresholdCheckerSettings ChekerSettings => _checker.ChekerSettings;

        public bool IsEnabledForOtdr => _checker.IsEnabledForOtdr;

        public object ThresholdUpdated
        {
            get { return _thresholdUpdated; }
            set { _thresholdUpdated = value; NotifyOfPropertyChange(() => ThresholdUpdated); }
        }

        public bool IsPass(OtdrThresholdMode mode, bool? isEventInSpan, double? value, int wavelen, bool isEndOfFiber, bool isReflective = false)
        {
            return _checker.IsPass(mode, isEventInSpan, value, wavelen, isEndOfFiber, isReflective);
        }
    }

    // OLTS pass/fail by the user's thresholds; OltsThresholdsUpdated follows the settings'.
    public class NotifyOltsThresholdChecker : PropertyChangedBase, INotifyOltsThresholdChecker
    {
        private readonly OltsThresholdChecker _checker;
        private object _oltsThresholdsUpdated;

        public NotifyOltsThresholdChecker(UserCloudSettings settings)
        {
            _checker = new OltsThresholdChecker(settings);
            // Follows every settings change too, not only the settings' own OltsThresholdsUpdated
            // signal.
            settings.PropertyChanged += (sender, args) => OltsThresholdsUpdated = new object();
        }

        public IOltsThresholdCheckerSettings CheckerSettings => _checker.CheckerSettings;

        public bool IsEnabledForOlts => _checker.IsEnabledForOlts;

        public object OltsThresholdsUpdated
        {
            get { return _oltsThresholdsUpdated; }
            set { _oltsThresholdsUpdated = value; NotifyOfPropertyChange(() => OltsThresholdsUpdated); }
        }

        public bool? IsPassOlts(OltsThresholdMode mode, double? value, string wavelen)
        {
            return _checker.IsPassOlts(mode, value, wavelen);
        }
    }
}
