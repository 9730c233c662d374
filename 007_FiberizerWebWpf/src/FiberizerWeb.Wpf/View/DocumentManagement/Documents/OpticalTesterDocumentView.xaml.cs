using System.Windows.Controls;
using System.Windows.Data;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public partial class OpticalTesterView : UserControl
    {
        public OpticalTesterView()
        {
            InitializeComponent();

            // The hosted view's grid names no source: its rows are the view model's FlexItems
            ui_tester._dataGridEditMode.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("FlexItems"));
        }
    }
}
