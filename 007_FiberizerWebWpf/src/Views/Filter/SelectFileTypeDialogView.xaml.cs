/*
 * Builds the control from its XAML markup and adds no code-behind logic.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Filter
{
    public partial class SelectFileTypeDialogView : UserControl
    {
        public SelectFileTypeDialogView()
        {
            InitializeComponent();
        }
    }
}
