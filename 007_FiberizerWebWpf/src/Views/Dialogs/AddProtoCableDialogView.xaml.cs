/*
 * Loads its XAML markup and nothing more; all behaviour lives in the markup.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class AddProtoCableDialogView : UserControl
    {
        public AddProtoCableDialogView()
        {
            InitializeComponent();
        }
    }
}
