/*
 * Decides whether an OLTS loss, power or ORL reading passes the per-wavelength limits from the
 * injected settings, returning true for pass, false for fail and null when the reading cannot be
 * judged. The guards run in a fixed order before the mode-specific comparison.
 */
using FiberizerShared;

namespace Brasazo.SorExaminer.EventsTable {
    public class OltsThresholdChecker: IOltsThresholdChecker {

        public IOltsThresholdCheckerSettings CheckerSettings { get; }

        public OltsThresholdChecker(IOltsThresholdCheckerSettings chekerSettings) {
            CheckerSettings = chekerSettings;
        }

        public bool? IsPassOlts(OltsThresholdMode mode, double? value, string wavelen) {

            // Because this guard precedes the null-value test, a checker without settings passes
            // even a missing reading.
            if (CheckerSettings == null) {
                return true;
            }

            if (value == null) {
                return null;
            }

            if (!CheckerSettings.EnableOltsPassFail) {
                return true;
            }

            // A wavelength with no configured threshold yields null (unknown) rather than a pass.
            if (!CheckerSettings.HasOltsThreshold(wavelen)) {
                return null;
            }

            OltsThreshold t = CheckerSettings.GetOltsThreshold(wavelen);

            switch (mode) {
                case (OltsThresholdMode.Loss): {
                        var threshold = t.LossThreshold;
                        // Both bounds are inclusive: with Min 0.5, a value of 0.5 is not below it
                        // and passes, while 0.4 fails.
                        if (threshold.Min.IsEnabled && (value < threshold.Min.Value)) {
                            return false;
                        }
                        if (threshold.Max.IsEnabled && (threshold.Max.Value < value)) {
                            return false;
                        }
                        break;
                    }

                case (OltsThresholdMode.Power): {
                        var threshold = t.PowerThreshold;
                        if (threshold.Min.IsEnabled && (value < threshold.Min.Value)) {
                            return false;
                        }
                        if (threshold.Max.IsEnabled && (threshold.Max.Value < value)) {
                            return false;
                        }
                        break;
                    }

                case (OltsThresholdMode.Orl): {
                        var threshold = t.OrlThreshold;
                        // ORL has only a lower bound, so with a limit of 30 a reading of 28 fails
                        // and any higher reading passes.
                        if (threshold.IsEnabled && (value < threshold.Value)) {
                            return false;
                        }
                        break;
                    }
            }

            // Modes outside the switch, and in-range readings, count as passing.
            return true;
        }

        public bool IsEnabledForOlts {
            get {
                return CheckerSettings.EnableOltsPassFail;
            }
        }
    }
}
