/*
 * Only builds the control from its XAML; no code-behind logic exists.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class BidirWizardView : UserControl
    {
        public BidirWizardView()
        {
            InitializeComponent();
        }
    }
}
