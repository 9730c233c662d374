/*
 * Code-behind that only loads this control's XAML layout through InitializeComponent.
 */
namespace FiberizerWeb.Views
{
    public partial class LeftPanelFilterView : System.Windows.Controls.UserControl
    {
        public LeftPanelFilterView()
        {
            this.InitializeComponent();
        }
    }
}
