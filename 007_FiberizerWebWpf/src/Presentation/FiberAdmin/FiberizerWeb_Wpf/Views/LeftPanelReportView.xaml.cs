/*
 * Code-behind that only loads this control's XAML layout through InitializeComponent.
 */
namespace FiberizerWeb.Views
{
    public partial class LeftPanelReportView : System.Windows.Controls.UserControl
    {
        public LeftPanelReportView()
        {
            this.InitializeComponent();
        }
    }
}
