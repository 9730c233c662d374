/*
 * Code-behind of the root route view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views
{
    public partial class RootRouteView : UserControl
    {
        public RootRouteView()
        {
            InitializeComponent();
        }
    }
}
