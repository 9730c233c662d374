/*
 * Builds the control from its XAML markup and adds no code-behind logic.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class MultiRenameFilesDialogView : UserControl
    {
        public MultiRenameFilesDialogView()
        {
            InitializeComponent();
        }
    }
}
