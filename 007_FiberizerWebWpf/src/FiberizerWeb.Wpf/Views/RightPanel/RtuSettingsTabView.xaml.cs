/*
 * Code-behind of the RTU settings tab; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class RtuSettingsTabView : UserControl
    {
        public RtuSettingsTabView()
        {
            InitializeComponent();
        }
    }
}
