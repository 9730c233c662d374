/*
 * Code-behind whose only work is loading this control's XAML layout through InitializeComponent.
 */
namespace FiberizerWeb.Views
{
    public partial class LeftPanelProtoCableView : System.Windows.Controls.UserControl
    {
        public LeftPanelProtoCableView()
        {
            this.InitializeComponent();
        }
    }
}
