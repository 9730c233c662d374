/*
 * Loads the XAML markup through InitializeComponent; no other code runs here at all.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class GenerateTraceFullDialogView : UserControl
    {
        public GenerateTraceFullDialogView()
        {
            InitializeComponent();
        }
    }
}
