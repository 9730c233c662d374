/*
 * Builds the control from its XAML; no other logic lives in this code-behind.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class SelectProtoCableDialogView : UserControl
    {
        public SelectProtoCableDialogView()
        {
            InitializeComponent();
        }
    }
}
