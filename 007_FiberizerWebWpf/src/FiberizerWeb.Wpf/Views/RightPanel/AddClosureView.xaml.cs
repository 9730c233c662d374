/*
 * Code-behind of the add-closure panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class AddClosureView : UserControl
    {
        public AddClosureView()
        {
            InitializeComponent();
        }
    }
}
