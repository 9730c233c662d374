/*
 * Builds the control from XAML; no other code-behind runs here.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class GenerateBidirView : UserControl
    {
        public GenerateBidirView()
        {
            InitializeComponent();
        }
    }
}
