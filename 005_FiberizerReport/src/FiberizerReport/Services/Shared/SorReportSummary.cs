/*
 * Builds loss statistics over report views. Per-direction span-loss summaries for A, for B and for
 * their per-view mean are computed lazily, all three at once. Static methods summarise event
 * losses either down the views for each event index (vertical) or across the events of each view
 * (horizontal). Each value passes through CalcMaxMinAverage, which updates Max, Min and Sum on a
 * MaxMinAverage constructed with the count of values it will receive. Event summaries come back
 * empty when the views differ in event count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FiberizerReport.Utils;

namespace FiberizerReport
{
    internal sealed class SorReportSummary
    {
        /// <summary>
        /// _a being non-null marks that all three summaries have been filled.
        /// </summary>
        private SorReportTraceSummary _a;
        private SorReportTraceSummary _b;
        private SorReportTraceSummary _abAverage;

        private readonly List<SorDataReportView> _sorsViewModels;

        public SorReportSummary(List<SorDataReportView> sorsViewModels)
        {
            _sorsViewModels = sorsViewModels;
        }

        public SorReportTraceSummary A
        {
            get
            {
                EnsureInitTracesSummary();
                return _a;
            }
        }

        public SorReportTraceSummary B
        {
            get
            {
                EnsureInitTracesSummary();
                return _b;
            }
        }


        public SorReportTraceSummary AbAverage
        {
            get
            {
                EnsureInitTracesSummary();
                return _abAverage;
            }
        }

        /// <summary>
        /// Each view must have a Paired view, since the B-direction span loss is read from it.
        /// </summary>
        private void EnsureInitTracesSummary()
        {
            if (_a != null)
                return;

            var aDistLossMaxMinAverage = new MaxMinAverage(_sorsViewModels.Count);
            var bDistLossMaxMinAverage = new MaxMinAverage(_sorsViewModels.Count);
            var abDistLossMaxMinAverage = new MaxMinAverage(_sorsViewModels.Count);
            foreach (var sorDataReportView in _sorsViewModels)
            {
                var spanLossA = sorDataReportView.SpanLoss;
                CalcMaxMinAverage(aDistLossMaxMinAverage, spanLossA);

                var spanLossB = sorDataReportView.Paired.SpanLoss;
                CalcMaxMinAverage(bDistLossMaxMinAverage, spanLossB);

                // The AB value is the plain mean of both directions, e.g. A 0.4 and B 0.6 give
                // 0.5.
                CalcMaxMinAverage(abDistLossMaxMinAverage, (spanLossA + spanLossB) / 2d);
            }

            _a = new SorReportTraceSummary(aDistLossMaxMinAverage);
            _b = new SorReportTraceSummary(bDistLossMaxMinAverage);
            _abAverage = new SorReportTraceSummary(abDistLossMaxMinAverage);
        }

        /// <summary>
        /// Returns one entry per event index, each summarising that event over all views. The B and
        /// AB summaries are null when isBidir is false. An empty list makes First throw.
        /// </summary>
        public static List<PairedSorReportEventSummary> GetVerticalEventsSummary(List<SorDataReportView> sorReportVms, bool isBidir)
        {
            var first = sorReportVms.First();
            // n is taken from the first view; the synchronisation check then ensures every view
            // has that many events, so indexing by i stays in range.
            var n = isBidir ? first.PairedSpanKeyEvents.Count : first.SpanKeyEvents.Count;
            var res = new List<PairedSorReportEventSummary>();
            if (!AreEventsSyncronized(sorReportVms, isBidir))
                return res;

            for (var i = 0; i < n; ++i)
            {
                var aELossMaxMinAverage = new MaxMinAverage(sorReportVms.Count);
                var bELossMaxMinAverage = isBidir ? new MaxMinAverage(sorReportVms.Count) : null;
                var abELossMaxMinAverage = isBidir ? new MaxMinAverage(sorReportVms.Count) : null;
                foreach (var sorReportView in sorReportVms)
                {
                    var eALoss = (isBidir
                        ? sorReportView.PairedSpanKeyEvents[i].A.Loss
                        : sorReportView.SpanKeyEvents[i].Loss).GetValueOrDefault();
                    CalcMaxMinAverage(aELossMaxMinAverage, eALoss);

                    if (!isBidir)
                        continue;

                    var eBLoss = sorReportView.PairedSpanKeyEvents[i].B.Loss.GetValueOrDefault();
                    CalcMaxMinAverage(bELossMaxMinAverage, eBLoss);

                    // Unlike the span-loss mean, the event AB value takes the absolute value, e.g.
                    // A -0.1 and B 0.3 give 0.1.
                    CalcMaxMinAverage(abELossMaxMinAverage, Math.Abs(eALoss + eBLoss) / 2);
                }

                res.Add(new PairedSorReportEventSummary(new SorReportEventSummary(aELossMaxMinAverage),
                    bELossMaxMinAverage != null ? new SorReportEventSummary(bELossMaxMinAverage) : null,
                    abELossMaxMinAverage != null ? new SorReportEventSummary(abELossMaxMinAverage) : null));
            }
            return res;
        }

        /// <summary>
        /// Returns one entry per view, each summarising that view's own events.
        /// </summary>
        public static List<PairedSorReportEventSummary> GetHorizontalEventsSummary(List<SorDataReportView> sorReportVms, bool isBidir)
        {
            if (!AreEventsSyncronized(sorReportVms, isBidir))
                return new List<PairedSorReportEventSummary>();

            return sorReportVms.Select(x => GetHorizontalEventSummary(x, isBidir)).ToList();
        }

        /// <summary>
        /// Needs no synchronisation check, since it reads the events of only one view.
        /// </summary>
        internal static PairedSorReportEventSummary GetHorizontalEventSummary(SorDataReportView sorReportView, bool isBidir)
        {
            var n = isBidir ? sorReportView.PairedSpanKeyEvents.Count : sorReportView.SpanKeyEvents.Count;
            var aELossMaxMinAverage = new MaxMinAverage(n);
            var bELossMaxMinAverage = isBidir ? new MaxMinAverage(n) : null;
            var abELossMaxMinAverage = isBidir ? new MaxMinAverage(n) : null;
            for (var i = 0; i < n; ++i)
            {
                var eALoss = (isBidir
                    ? sorReportView.PairedSpanKeyEvents[i].A.Loss
                    : sorReportView.SpanKeyEvents[i].Loss).GetValueOrDefault();
                CalcMaxMinAverage(aELossMaxMinAverage, eALoss);

                if (!isBidir)
                    continue;

                var eBLoss = sorReportView.PairedSpanKeyEvents[i].B.Loss.GetValueOrDefault();
                CalcMaxMinAverage(bELossMaxMinAverage, eBLoss);

                CalcMaxMinAverage(abELossMaxMinAverage, Math.Abs(eALoss + eBLoss) / 2);
            }
            return new PairedSorReportEventSummary(new SorReportEventSummary(aELossMaxMinAverage),
                bELossMaxMinAverage != null ? new SorReportEventSummary(bELossMaxMinAverage) : null,
                abELossMaxMinAverage != null ? new SorReportEventSummary(abELossMaxMinAverage) : null);
        }

        /// <summary>
        /// Only event counts are compared, each against the first view.
        /// </summary>
        private static bool AreEventsSyncronized(List<SorDataReportView> sorReportVms, bool isBidir)
        {
            var first = sorReportVms.First();
            if (isBidir)
            {
                if (sorReportVms.Any(x => x.PairedSpanKeyEvents.Count != first.PairedSpanKeyEvents.Count))
                    return false;
            }
            else
            {
                if (sorReportVms.Any(x => x.SpanKeyEvents.Count != first.SpanKeyEvents.Count))
                    return false;
            }
            return true;
        }

        private static void CalcMaxMinAverage(MaxMinAverage dest, double newValue)
        {
            dest.Max = Math.Max(dest.Max, newValue);
            dest.Min = Math.Min(dest.Min, newValue);
            dest.Sum += newValue;
        }
    }
}
