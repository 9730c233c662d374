/*
 * Only loads the control's XAML; nothing else in this control runs in code.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class ZoomBidirAreaDialogView : UserControl
    {
        public ZoomBidirAreaDialogView()
        {
            InitializeComponent();
        }
    }
}
