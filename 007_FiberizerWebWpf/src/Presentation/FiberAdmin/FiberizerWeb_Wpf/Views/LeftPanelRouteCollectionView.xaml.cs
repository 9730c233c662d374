/*
 * Code-behind whose only work is loading this control's XAML layout through InitializeComponent.
 */
namespace FiberizerWeb.Views
{
    public partial class LeftPanelRouteCollectionView : System.Windows.Controls.UserControl
    {
        public LeftPanelRouteCollectionView()
        {
            this.InitializeComponent();
        }
    }
}
