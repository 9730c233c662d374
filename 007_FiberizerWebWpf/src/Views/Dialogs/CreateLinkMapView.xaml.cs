/*
 * Loads the XAML markup only; the code-behind holds no other logic.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class CreateLinkMapView : UserControl
    {
        public CreateLinkMapView()
        {
            InitializeComponent();
        }
    }
}
