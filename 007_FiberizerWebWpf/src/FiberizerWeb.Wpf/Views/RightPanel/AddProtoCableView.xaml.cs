/*
 * Code-behind of the add-proto-cable panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class AddProtoCableView : UserControl
    {
        public AddProtoCableView()
        {
            InitializeComponent();
        }
    }
}
