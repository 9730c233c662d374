// Stands in for ComponentOne C1.WPF.Maps: C1Maps as AddLocationView.xaml (through the ComponentOne XAML namespace) and the
// 007 map behaviours use it; a plain control that draws no map, so screen and geographic coordinates are the same.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.componentone.com/winfx/2006/xaml", "C1.WPF.Maps")]

namespace C1.WPF.Maps
{
    public class C1Maps : Control
    {
        public Point ScreenToGeographic(Point point)
        {
            return point;
        }
    }
}
