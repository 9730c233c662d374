/*
 * Code-behind that only loads this control's XAML layout through InitializeComponent.
 */
namespace FiberizerWeb.Views
{
    public partial class LeftPanelOtdrView : System.Windows.Controls.UserControl
    {
        public LeftPanelOtdrView()
        {
            this.InitializeComponent();
        }
    }
}
