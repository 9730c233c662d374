/*
 * Routed event data that carries one settable double, NewValue.
 */
using System.Windows;

namespace FiberizerWeb.AbstractUi.Markers
{
    public class PositionChangedEventArgs : RoutedEventArgs
    {
        public double NewValue { get; set; }
    }
}
