/*
 * Code-behind of the add-cable panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class AddCableView : UserControl
    {
        public AddCableView()
        {
            InitializeComponent();
        }
    }
}
