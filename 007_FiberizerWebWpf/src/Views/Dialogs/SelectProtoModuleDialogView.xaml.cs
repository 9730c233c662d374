/*
 * Loads its XAML markup through InitializeComponent and adds nothing else in code.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class SelectProtoModuleDialogView : UserControl
    {
        public SelectProtoModuleDialogView()
        {
            InitializeComponent();
        }
    }
}
