using System.ComponentModel;
using Brasazo.PortableGeometry;

namespace FiberizerWeb.AbstractUi.Markers
{
    public interface IMarkableTrace : ITrace, INotifyPropertyChanged
    {
        double Direct(double x);
        double Inverse(double y, double hintX);

        /// <summary>
        /// Трейс может отображаться со смещением обычно от 0 до 1,
        /// чтобы трейсы не накладывались друг на друга.
        /// </summary>
        double NormalizedVerticalOffset { get; }

        Rect ViewPort { get; }
    }
}
