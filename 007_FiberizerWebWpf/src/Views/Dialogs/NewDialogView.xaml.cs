/*
 * Only InitializeComponent runs; all behaviour comes from the XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class NewDialogView : UserControl
    {
        public NewDialogView()
        {
            InitializeComponent();
        }
    }
}
