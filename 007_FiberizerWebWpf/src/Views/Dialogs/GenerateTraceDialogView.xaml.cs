/*
 * Builds the control from its XAML; the code-behind does nothing more than that.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class GenerateTraceDialogView : UserControl
    {
        public GenerateTraceDialogView()
        {
            InitializeComponent();
        }
    }
}
