/*
 * Builds the control from its XAML markup; no further code runs here.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class CreateCompareManyView : UserControl
    {
        public CreateCompareManyView()
        {
            InitializeComponent();
        }
    }
}
