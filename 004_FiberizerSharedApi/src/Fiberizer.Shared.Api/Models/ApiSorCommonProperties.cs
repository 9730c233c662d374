/*
 * SOR properties in one set, covering identification text, fiber parameters, thresholds and
 * merged-event and span settings. Most numeric and boolean values are nullable, so they can stay
 * unset. When serialized with JsonSettings, the null values are left out of the JSON.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiSorCommonProperties
    {
        public double? RefractionIndex { get; set; }

        public double? BackscatterCoefficient { get; set; }

        public string Job { get; set; }
        public string Cable { get; set; }
        public string Fiber { get; set; }
        public string Trace { get; set; }
        public string FiberType { get; set; }
        public string OriginatingLocation { get; set; }
        public string TerminatingLocation { get; set; }
        public string FiberStatus { get; set; }
        public string TraceType { get; set; }
        public string CableCode { get; set; }
        public string Operator { get; set; }
        public string Comment { get; set; }
        public double? EventLossThreshold { get; set; }
        public double? ReflectanceThreshold { get; set; }
        public double? EndOfFiberThreshold { get; set; }
        public int? MergedEventBeginIndex { get; set; }
        public int? MergedEventReversedEndIndex { get; set; }
        /// <summary>
        /// Unlike the values around it, this is a plain int, so it is always present and defaults
        /// to 0.
        /// </summary>
        public int MinMergedEventsLength { get; set; }
        public bool? SpanBeginIncludesEventLoss { get; set; }
        public bool? SpanEndIncludesEventLoss { get; set; }
    }
}
