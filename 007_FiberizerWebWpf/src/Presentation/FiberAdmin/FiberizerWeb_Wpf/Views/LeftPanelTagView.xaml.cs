/*
 * Code-behind that only loads this control's XAML layout through InitializeComponent.
 */
namespace FiberizerWeb.Views
{
    public partial class LeftPanelTagView : System.Windows.Controls.UserControl
    {
        public LeftPanelTagView()
        {
            this.InitializeComponent();
        }
    }
}
