/*
 * Gives a ruler a matrix from normalized coordinates to distance in the selected unit, and display
 * text for a value on either axis.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Brasazo.PortableGeometry;
using Brasazo.SharedCommons.Intervals;

namespace FiberizerWeb.AbstractUi.Ruler
{
    public interface IMeasurableArea : INotifyPropertyChanged
    {
        Matrix NormToDistanceInSelectedUnit { get; }
        string GetText(Orientation axis, double value);
    }
}
