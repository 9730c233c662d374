/*
 * Code-behind of the add-or-edit-route panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class AddOrEditRouteView : UserControl
    {
        public AddOrEditRouteView()
        {
            InitializeComponent();
        }
    }
}
