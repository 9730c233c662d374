/*
 * Only loads the control's XAML through InitializeComponent; nothing else in this control runs in
 * code.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class MeasureOnManyWavelengthsDialogView : UserControl
    {
        public MeasureOnManyWavelengthsDialogView()
        {
            InitializeComponent();
        }
    }
}
