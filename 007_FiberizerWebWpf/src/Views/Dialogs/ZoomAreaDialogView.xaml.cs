/*
 * Loads the XAML markup through InitializeComponent; no other code runs at all.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class ZoomAreaDialogView : UserControl
    {
        public ZoomAreaDialogView()
        {
            InitializeComponent();
        }
    }
}
