/*
 * Read-only loss views over a shared MaxMinAverage. The trace and event summaries read its Max,
 * Min and Average on each access, so later updates to the accumulator show through. The paired
 * summary groups the A, B and AB-average event summaries.
 */
namespace FiberizerReport
{
    public sealed class SorReportTraceSummary
    {
        private readonly MaxMinAverage _loss;

        public SorReportTraceSummary(MaxMinAverage loss)
        {
            _loss = loss;
        }

        public double MaxLoss
        {
            get { return _loss.Max; }
        }

        public double MinLoss
        {
            get { return _loss.Min; }
        }

        public double AverageLoss
        {
            get { return _loss.Average; }
        }
    }

    /// <summary>
    /// Behaves the same as SorReportTraceSummary, as a distinct type for event loss.
    /// </summary>
    public sealed class SorReportEventSummary
    {
        private readonly MaxMinAverage _loss;

        public SorReportEventSummary(MaxMinAverage loss)
        {
            _loss = loss;
        }

        public double MaxLoss
        {
            get { return _loss.Max; }
        }

        public double MinLoss
        {
            get { return _loss.Min; }
        }

        public double AverageLoss
        {
            get { return _loss.Average; }
        }
    }

    /// <summary>
    /// Holds three independent summaries; nothing here derives AbAverage from A and B.
    /// </summary>
    public sealed class PairedSorReportEventSummary
    {
        public SorReportEventSummary A { get; private set; }
        public SorReportEventSummary B { get; private set; }
        public SorReportEventSummary AbAverage { get; private set; }

        public PairedSorReportEventSummary(SorReportEventSummary a, SorReportEventSummary b, SorReportEventSummary average)
        {
            A = a;
            B = b;
            AbAverage = average;
        }
    }
}
