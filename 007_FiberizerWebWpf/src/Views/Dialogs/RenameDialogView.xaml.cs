/*
 * Only loads the XAML markup; no other code runs here.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class RenameDialogView : UserControl
    {
        public RenameDialogView()
        {
            InitializeComponent();
        }
    }
}
