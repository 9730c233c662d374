/*
 * Loads the control's XAML markup; no further code-behind runs.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class SaveOrDiscardView : UserControl
    {
        public SaveOrDiscardView()
        {
            InitializeComponent();
        }
    }
}
