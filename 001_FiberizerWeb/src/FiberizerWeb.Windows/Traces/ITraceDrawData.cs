/*
 * Gives a trace renderer a color, a point list, an optional span start and a reverse flag; the
 * metadata variant adds span and key-event points plus a summary.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace AbstractUi.Traces
{
    public interface ITraceDrawData
    {
        Color Color { get; }
        List<Point> Points { get; }
        double? SpanBegin { get; }
        bool IsReverse { get; }
    }

    public interface ITraceDrawMetaData : ITraceDrawData
    {
        Brasazo.PortableGeometry.Point[] Spans { get; }
        Brasazo.PortableGeometry.Point[] KeyEvents { get; }
        string Summary { get; }
    }
}
