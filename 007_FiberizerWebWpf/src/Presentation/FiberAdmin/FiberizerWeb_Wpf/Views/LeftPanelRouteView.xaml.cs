/*
 * Code-behind that only loads this control's XAML layout through InitializeComponent.
 */
namespace FiberizerWeb.Views
{
    public partial class LeftPanelRouteView : System.Windows.Controls.UserControl
    {
        public LeftPanelRouteView()
        {
            this.InitializeComponent();
        }
    }
}
