/*
 * Code-behind that only loads this control's XAML layout through InitializeComponent.
 */
namespace FiberizerWeb.Views
{
    public partial class LeftPanelLocationView : System.Windows.Controls.UserControl
    {
        public LeftPanelLocationView()
        {
            this.InitializeComponent();
        }
    }
}
