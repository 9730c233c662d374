/*
 * Only InitializeComponent runs here, so everything this control shows and does comes from its
 * XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class RtuMeasurementParametersDialogView : UserControl
    {
        public RtuMeasurementParametersDialogView()
        {
            InitializeComponent();
        }
    }
}
