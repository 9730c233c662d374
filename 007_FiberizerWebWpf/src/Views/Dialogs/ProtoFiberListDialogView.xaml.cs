/*
 * Loads its XAML markup through InitializeComponent and does nothing else in code.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class ProtoFiberListDialogView : UserControl
    {
        public ProtoFiberListDialogView()
        {
            InitializeComponent();
        }
    }
}
