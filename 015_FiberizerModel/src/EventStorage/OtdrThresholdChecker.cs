/*
 * Judges an OTDR measurement against per-wavelength limits from the injected settings and returns
 * a plain pass or fail, never an unknown. Missing settings, an end-of-fiber event, an event
 * outside the span, a missing value or disabled pass/fail each pass at once. Only then is the
 * limit chosen by mode, and only the check for that mode applies when it is active.
 */
namespace Brasazo.SorExaminer.EventsTable {
    public class OtdrThresholdChecker: IOtdrThresholdChecker {

        public IOtdrThresholdCheckerSettings ChekerSettings { get; }

        public OtdrThresholdChecker(IOtdrThresholdCheckerSettings chekerSettings) {
            ChekerSettings = chekerSettings;
        }

        public bool IsPass(OtdrThresholdMode mode, bool? isEventInSpan, double? value, int wavelen, bool isEndOfFiber, bool isReflective) {

            if (ChekerSettings == null) {
                return true;
            }

            if (isEndOfFiber) {
                return true;
            }

            // A null span flag counts as in span, so only an explicit false skips the check.
            if (isEventInSpan.HasValue && !isEventInSpan.Value) {
                return true;
            }

            if (value == null) {
                return true;
            }

            if (!ChekerSettings.EnableOtdrPassFail) {
                return true;
            }

            // Reflective events use the connector limit and others the splice limit; if that
            // kind's check is inactive, no later branch matches Event mode and the event passes.
            if ((mode == OtdrThresholdMode.Event)) {

                if (isReflective && ChekerSettings.ConnectorLossActive) {
                    // Limits are inclusive maxima: a loss equal to the limit passes.
                    return value <= ChekerSettings.GetConnectorLoss(wavelen);
                    
                }

                if (!isReflective && ChekerSettings.SpliceLossActive) {
                    return value <= ChekerSettings.GetSpliceLoss(wavelen);
                }
            }  

            if (mode == OtdrThresholdMode.Reflectance && ChekerSettings.ReflectanceActive) {
                return value <= ChekerSettings.GetReflectance(wavelen);
            }

            if (mode == OtdrThresholdMode.Attenuation && ChekerSettings.AttenuationActive) {
                return value <= ChekerSettings.GetAttenuation(wavelen);
            }

            if (mode == OtdrThresholdMode.TotalLoss && ChekerSettings.TotalLossActive) {
                return value <= ChekerSettings.GetTotalLoss(wavelen);
            }

            if (mode == OtdrThresholdMode.TotalOrl && ChekerSettings.TotalORLActive) {
                return value <= ChekerSettings.GetTotalOrl(wavelen);
            }

            if (mode == OtdrThresholdMode.FiberLenght && ChekerSettings.FiberLengthActive) {
                // Fiber length is a minimum, so with a limit of 1000 a value of 999.5 fails.
                return value >= ChekerSettings.GetFiberLenght(wavelen);
            }

            return true;
        }

        public bool IsEnabledForOtdr {
            get {
                return ChekerSettings.EnableOtdrPassFail;
            }
        }

    }
}
