/*
 * Loads the XAML markup through InitializeComponent; no other code runs here.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class BidirGenerateDialogView : UserControl
    {
        public BidirGenerateDialogView()
        {
            InitializeComponent();
        }
    }
}
