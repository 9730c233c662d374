/*
 * Builds the control from XAML through InitializeComponent and nothing more.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class RtuDialogView : UserControl
    {
        public RtuDialogView()
        {
            InitializeComponent();
        }
    }
}
