/*
 * Only InitializeComponent runs, building the control from its XAML markup alone.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class SkippedFilesDialogView : UserControl
    {
        public SkippedFilesDialogView()
        {
            InitializeComponent();
        }
    }
}
