/*
 * Code-behind that only loads this control's XAML layout through InitializeComponent.
 */
namespace FiberizerWeb.Views
{
    public partial class LeftPanelRtuView : System.Windows.Controls.UserControl
    {
        public LeftPanelRtuView()
        {
            this.InitializeComponent();
        }
    }
}
