/*
 * Code-behind that only loads this control's XAML layout through InitializeComponent.
 */
namespace FiberizerWeb.Views
{
    public partial class LeftPanelCableView : System.Windows.Controls.UserControl
    {
        public LeftPanelCableView()
        {
            this.InitializeComponent();
        }
    }
}
