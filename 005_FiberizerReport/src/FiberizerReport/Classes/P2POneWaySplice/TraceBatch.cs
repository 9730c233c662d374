/*
 * Lays out per-trace key-event losses as table batches. The constructor copies each report view
 * into a Trace. MakeSureEachTraceHasSameEventCount pads shorter event lists and should run before
 * DivideIntoBatches, which takes the event count from the first trace only. Up to 18 events fit in
 * a single batch holding every trace. Beyond that, traces are grouped into pages of 11, or 6 above
 * 35 events. Each page's events are cut into column chunks, and every chunk except the last ends
 * in an ellipsis column.
 */
using System.Collections.Generic;
using System.Linq;

namespace FiberizerReport.P2POneWaySplice
{
    /// <summary>
    /// Index is the 1-based event number; an ellipsis column keeps Index 0 and sets ShowEllipsis.
    /// </summary>
    public class ColumnHeader
    {
        public int Index { get; set; }

        public bool ShowEllipsis { get; set; }
    }

    public class Event
    {
        public double? Loss { get; set; }

        public bool ShowEllipsis { get; set; }
    }

    public class Trace
    {
        public string FileName { get; set; }

        public double Wavelength { get; set; }

        public string FiberId { get; set; }

        public List<Event> Events { get; set; }
    }

    public class TraceBatch
    {
        public ColumnHeader[] Indices { get; set; }

        public Trace[] Traces { get; set; }
    }

    public class TraceBatchHelper
    {
        /// <summary>
        /// Column limit per batch, counting the ellipsis column when one is added.
        /// </summary>
        private const int MaxEventsInLine = 18;
        private readonly Trace[] _traces;

        public TraceBatchHelper(SorDataReportView[] sorDataReportViews)
        {
            _traces = sorDataReportViews.Select(s => new Trace
            {
                Wavelength = s.NominalWavelength,
                FiberId = s.FiberId,
                FileName = s.FileName,
                Events = s.SpanKeyEvents.Select(e => new Event { Loss = e.Loss }).ToList()
            }).ToArray();
        }

        /// <summary>
        /// Returns this so the call can be chained. Padding events have a null Loss; e.g. counts 3
        /// and 5 give the first trace two empty events. An empty trace array makes Max throw.
        /// </summary>
        public TraceBatchHelper MakeSureEachTraceHasSameEventCount()
        {
            var maxEvents = _traces.Max(t => t.Events.Count);
            foreach (var trace in _traces)
            {
                if (trace.Events.Count != maxEvents)
                    trace.Events.AddRange(Enumerable.Range(0, maxEvents - trace.Events.Count).Select(_ => new Event()));
            }

            return this;
        }

        public List<TraceBatch> DivideIntoBatches()
        {
            // Reads the first trace, so at least one trace is required.
            var eventsCount = _traces[0].Events.Count;
            if (eventsCount <= MaxEventsInLine)
            {
                return new List<TraceBatch> { new TraceBatch { Indices = _traces[0].Events.Select((e, i) => new ColumnHeader { Index = i + 1 }).ToArray(), Traces = _traces } };
            }

            var tracesBatches = new List<TraceBatch>(3);
            var tracesInPageCount = eventsCount <= 35 ? 11 : 6;

            for (var itracesInPageCount = 0; itracesInPageCount < _traces.Length; itracesInPageCount += tracesInPageCount)
            {
                var res = RenderPage(_traces.Skip(itracesInPageCount).Take(tracesInPageCount).ToList());
                tracesBatches.AddRange(res);
            }

            return tracesBatches;
        }

        private static List<TraceBatch> RenderPage(List<Trace> traces)
        {
            var tracesBatches = new List<TraceBatch>(3);
            var eventsCount = traces[0].Events.Count;

            // The step is 17 because every non-final chunk holds 17 events plus the ellipsis
            // column, 18 columns in all. With 40 events the chunks hold events 1 to 17, 18 to 34,
            // and then 35 to 40, where the remaining 6 fit and the loop breaks.
            for (var i = 0; i < eventsCount; i += MaxEventsInLine - 1)
            {
                if (eventsCount - i <= MaxEventsInLine)
                {
                    var res = new TraceBatch
                    {
                        Indices = traces[0].Events.Skip(i).Select((_, index) => new ColumnHeader { Index = i + index + 1 }).ToArray(),
                        Traces = traces.Select(t => new Trace
                        {
                            FiberId = t.FiberId,
                            FileName = t.FileName,
                            Wavelength = t.Wavelength,
                            Events = t.Events.Skip(i).ToList()
                        }).ToArray()
                    };
                    tracesBatches.Add(res);
                    break;
                }
                else
                {
                    var res = new TraceBatch
                    {
                        Indices = traces[0].Events.Skip(i).Take(MaxEventsInLine - 1).Select((_, index) => new ColumnHeader { Index = i + index + 1 })
                            .Concat(new[] { new ColumnHeader { ShowEllipsis = true } }).ToArray(),
                        Traces = traces.Select(t =>
                        {
                            var tr = new Trace();
                            tr.FiberId = t.FiberId;
                            tr.FileName = t.FileName;
                            tr.Wavelength = t.Wavelength;
                            tr.Events = t.Events.Skip(i).Take(MaxEventsInLine - 1)
                                .Concat(new[] { new Event { ShowEllipsis = true } }).ToList();
                            return tr;
                        }).ToArray()
                    };
                    tracesBatches.Add(res);
                }
            }

            return tracesBatches;
        }
    }
}
