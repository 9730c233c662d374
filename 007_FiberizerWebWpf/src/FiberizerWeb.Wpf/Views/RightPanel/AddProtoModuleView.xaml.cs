/*
 * Code-behind of the add-proto-module panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class AddProtoModuleView : UserControl
    {
        public AddProtoModuleView()
        {
            InitializeComponent();
        }
    }
}
