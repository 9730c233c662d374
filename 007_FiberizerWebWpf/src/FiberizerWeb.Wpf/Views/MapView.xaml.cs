/*
 * Code-behind of the map view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views
{
    public partial class MapView : UserControl
    {
        public MapView()
        {
            InitializeComponent();
        }
    }
}
