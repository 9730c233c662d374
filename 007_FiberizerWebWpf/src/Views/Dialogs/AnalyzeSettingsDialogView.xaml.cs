/*
 * Builds the control from its XAML; the code-behind adds no logic of its own.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class AnalyzeSettingsDialogView : UserControl
    {
        public AnalyzeSettingsDialogView()
        {
            InitializeComponent();
        }
    }
}
