/*
 * Settings for INativeFeatures.ChangeLinkMapSpan. The begin and end of the span each have an
 * index, an event-loss flag and a compensated loss, all nullable, so any of them can be omitted.
 */
namespace FiberizerShared.Abstract
{
    public class ChangedLinkMapSpanParameters
    {
        public bool? BeginIncludesEventLoss { get; set; }

        public bool? EndIncludesEventLoss { get; set; }

        public int? BeginIndex { get; set; }

        // Negative: counted from the end (-1 = the last element).
        public int? EndIndex { get; set; }

        public double? BeginCompensatedLoss { get; set; }

        public double? EndCompensatedLoss { get; set; }
    }
}
