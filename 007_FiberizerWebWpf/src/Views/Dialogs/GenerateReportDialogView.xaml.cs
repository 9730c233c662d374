/*
 * Loads its XAML markup through InitializeComponent and adds no logic of its own.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class GenerateReportDialogView : UserControl
    {
        public GenerateReportDialogView()
        {
            InitializeComponent();
        }
    }
}
