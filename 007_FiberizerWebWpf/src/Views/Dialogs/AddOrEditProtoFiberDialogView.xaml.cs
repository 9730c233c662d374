/*
 * Only loads the control's XAML through InitializeComponent; nothing else runs in code.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class AddOrEditProtoFiberDialogView : UserControl
    {
        public AddOrEditProtoFiberDialogView()
        {
            InitializeComponent();
        }
    }
}
