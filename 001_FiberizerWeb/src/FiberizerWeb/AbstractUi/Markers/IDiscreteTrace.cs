/*
 * Extends ITrace with a read-only vertical offset and viewport rectangle, plus change
 * notification.
 */
using System.ComponentModel;
using Brasazo.PortableGeometry;

namespace FiberizerWeb.AbstractUi.Markers
{
    public interface IDiscreteTrace : ITrace, INotifyPropertyChanged
    {
        double VerticalOffset { get; }
        Rect ViewPort { get; }
    }
}
