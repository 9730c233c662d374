/*
 * Only InitializeComponent runs here, building the control from its XAML markup.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class AddRtuRouteConnectionView : UserControl
    {
        public AddRtuRouteConnectionView()
        {
            InitializeComponent();
        }
    }
}
