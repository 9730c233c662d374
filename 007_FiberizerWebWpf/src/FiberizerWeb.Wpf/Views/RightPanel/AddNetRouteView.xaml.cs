/*
 * Code-behind of the add-net-route panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class AddNetRouteView : UserControl
    {
        public AddNetRouteView()
        {
            InitializeComponent();
        }
    }
}
