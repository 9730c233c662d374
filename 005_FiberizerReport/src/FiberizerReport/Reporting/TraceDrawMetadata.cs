/*
 * Holds what is needed to draw one trace, its points, color and optional span, key-event and
 * summary data, passed once to the constructor and exposed through get-only properties.
 */
using System.Collections.Generic;
using Brasazo.OtdrDataFormat;
using AbstractUi.Traces;
using System.Windows.Media;
using System.Windows;
using Brasazo.PortableGeometry;

namespace FiberizerReport
{
    public class TraceDrawMetadata : ITraceDrawMetaData
    {
        public Color Color { get; }

        public List<System.Windows.Point> Points { get; }

        public double? SpanBegin { get; }

        public bool IsReverse { get; }

        public Brasazo.PortableGeometry.Point[] Spans { get; }

        public Brasazo.PortableGeometry.Point[] KeyEvents { get; }

        public string Summary { get; }

        /// <summary>
        /// Optional arguments default to null, so a caller passing only points and color gets null
        /// Spans, KeyEvents and Summary.
        /// </summary>
        public TraceDrawMetadata(List<System.Windows.Point> points, Color traceColor, Brasazo.PortableGeometry.Point[] screenSpans = null, Brasazo.PortableGeometry.Point[] keyEvents = null, string summary = null)
        {
            // Keeps the caller's list itself rather than a copy, so later changes to that list
            // show through Points.
            Points = points;
            Color = traceColor;
            Spans = screenSpans;
            KeyEvents = keyEvents;
            Summary = summary;
        }
    }
}
