/*
 * Code-behind of the OTDR manage panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class OtdrManageView : UserControl
    {
        public OtdrManageView()
        {
            InitializeComponent();
        }
    }
}
