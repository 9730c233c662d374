/*
 * Code-behind that only loads this control's XAML layout through InitializeComponent.
 */
namespace FiberizerWeb.Views
{
    public partial class LeftPanelClosureView : System.Windows.Controls.UserControl
    {
        public LeftPanelClosureView()
        {
            this.InitializeComponent();
        }
    }
}
