/*
 * Builds the control from XAML; the code-behind holds no other logic at all.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class ReadOtdrParametersDialogView : UserControl
    {
        public ReadOtdrParametersDialogView()
        {
            InitializeComponent();
        }
    }
}
