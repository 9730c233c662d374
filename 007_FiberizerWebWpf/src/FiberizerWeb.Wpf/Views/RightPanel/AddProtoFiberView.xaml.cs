/*
 * Code-behind of the add-proto-fibre panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class AddProtoFiberView : UserControl
    {
        public AddProtoFiberView()
        {
            InitializeComponent();
        }
    }
}
