/*
 * Code-behind that only loads this control's XAML layout through InitializeComponent.
 */
namespace FiberizerWeb.Views
{
    public partial class LeftPanelOdfView : System.Windows.Controls.UserControl
    {
        public LeftPanelOdfView()
        {
            this.InitializeComponent();
        }
    }
}
