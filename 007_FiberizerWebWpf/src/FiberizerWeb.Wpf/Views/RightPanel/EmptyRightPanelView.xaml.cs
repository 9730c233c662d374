/*
 * Code-behind of the empty right panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class EmptyRightPanelView : UserControl
    {
        public EmptyRightPanelView()
        {
            InitializeComponent();
        }
    }
}
