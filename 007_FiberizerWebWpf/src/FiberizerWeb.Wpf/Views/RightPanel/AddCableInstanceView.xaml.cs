/*
 * Code-behind of the add-cable-instance panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class AddCableInstanceView : UserControl
    {
        public AddCableInstanceView()
        {
            InitializeComponent();
        }
    }
}
