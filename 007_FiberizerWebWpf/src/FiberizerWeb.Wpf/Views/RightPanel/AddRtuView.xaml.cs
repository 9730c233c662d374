/*
 * Code-behind of the add-RTU panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class AddRtuView : UserControl
    {
        public AddRtuView()
        {
            InitializeComponent();
        }
    }
}
