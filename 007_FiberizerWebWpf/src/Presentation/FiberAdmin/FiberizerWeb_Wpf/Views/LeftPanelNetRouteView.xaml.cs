/*
 * Code-behind that only loads this control's XAML layout through InitializeComponent.
 */
namespace FiberizerWeb.Views
{
    public partial class LeftPanelNetRouteView : System.Windows.Controls.UserControl
    {
        public LeftPanelNetRouteView()
        {
            this.InitializeComponent();
        }
    }
}
