/*
 * Code-behind whose only work is loading this control's XAML layout through InitializeComponent.
 */
namespace FiberizerWeb.Views
{
    public partial class LeftPanelProtoFiberView : System.Windows.Controls.UserControl
    {
        public LeftPanelProtoFiberView()
        {
            this.InitializeComponent();
        }
    }
}
