/*
 * Builds the control from XAML; the code-behind has no logic beyond that.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class SorFilesBulkEditDialogView : UserControl
    {
        public SorFilesBulkEditDialogView()
        {
            InitializeComponent();
        }
    }
}
