using System.Collections.Generic;
using System.ComponentModel;
using Brasazo.PortableGeometry;
using Brasazo.SorExaminer.DomainModel.Sor;

namespace FiberizerWeb.AbstractUi.Traces.Wpf
{
    public interface IWpfVisualizableTrace : INotifyPropertyChanged
    {
        IEnumerable<System.Windows.Point> Points { get; }
        IEnumerable<System.Windows.Point> FullPoints { get; }
        Owt? SpanBegin { get; }

        /// <summary>
        /// Draw area is presented in points coordinates
        /// </summary>
        Matrix PointsToNorm { get; }

        /// <summary>
        /// Draw area is presented in trace coordinates
        /// </summary>
        Matrix TraceToNorm { get; }

        /// <summary>
        /// Draw area is presented in events coordinates
        /// </summary>
        Matrix EventsToNorm { get; }

        double VerticalOffset { get; set; }
        System.Windows.Media.Color TraceColor { get; }
        Rect ViewPort { get; set; }
    }
}
