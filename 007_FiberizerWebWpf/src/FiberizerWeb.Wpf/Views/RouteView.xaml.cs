/*
 * Code-behind of the route view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views
{
    public partial class RouteView : UserControl
    {
        public RouteView()
        {
            InitializeComponent();
        }
    }
}
