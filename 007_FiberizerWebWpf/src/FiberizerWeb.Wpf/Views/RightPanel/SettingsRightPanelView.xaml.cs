/*
 * Code-behind of the settings right panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class SettingsRightPanelView : UserControl
    {
        public SettingsRightPanelView()
        {
            InitializeComponent();
        }
    }
}
