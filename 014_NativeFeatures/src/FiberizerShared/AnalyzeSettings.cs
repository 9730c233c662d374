/*
 * Options for INativeFeatures.Analyze: custom thresholds, or flags for thresholds read from the
 * SOR or set automatically, plus the begin span and the reverse end span. The parameterless
 * constructor leaves CustomThresholds and both spans null and both flags false.
 */
namespace FiberizerShared.Abstract
{
    public class AnalyzeSettings
    {
        public AnalyzeSettings()
        {
        }

        /// <summary>
        /// Sets only CustomThresholds, so both flags stay false and both spans stay null.
        /// </summary>
        public AnalyzeSettings(double eventLossThreshold, double reflectanceThreshold, double endOfFiberThreshold)
        {
            CustomThresholds = new Thresholds
            {
                EventLossThreshold = eventLossThreshold,
                ReflectanceThreshold = reflectanceThreshold,
                EndOfFiberThreshold = endOfFiberThreshold
            };
        }

        // A new object each time: callers set its span afterwards.
        public static AnalyzeSettings FromSor => new AnalyzeSettings { UseThresholdsFromSor = true };

        public Thresholds CustomThresholds { get; set; }

        public bool UseThresholdsFromSor { get; set; }

        public bool UseAutoThresholds { get; set; }

        public AnalyseSetSpan SpanBegin { get; set; }

        public AnalyseSetSpan ReverseSpanEnd { get; set; }

        public class Thresholds
        {
            public double EventLossThreshold { get; set; }

            public double ReflectanceThreshold { get; set; }

            public double EndOfFiberThreshold { get; set; }
        }
    }
}
