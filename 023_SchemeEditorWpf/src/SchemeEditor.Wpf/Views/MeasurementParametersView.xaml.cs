using System.Windows.Controls;

namespace SchemeEditor.Views
{
    /// <summary>
    /// The parameters of one measurement (MeasurementParametersViewModel).
    /// </summary>
    public partial class MeasurementParametersView : UserControl
    {
        public MeasurementParametersView()
        {
            InitializeComponent();
        }
    }
}
