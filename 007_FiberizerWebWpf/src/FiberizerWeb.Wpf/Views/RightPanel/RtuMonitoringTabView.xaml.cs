/*
 * Code-behind of the RTU monitoring tab; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class RtuMonitoringTabView : UserControl
    {
        public RtuMonitoringTabView()
        {
            InitializeComponent();
        }
    }
}
