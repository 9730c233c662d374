/*
 * Only InitializeComponent runs, so everything the control shows comes from XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class CreateCableChoiceDialogView : UserControl
    {
        public CreateCableChoiceDialogView()
        {
            InitializeComponent();
        }
    }
}
