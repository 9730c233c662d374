using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.Micro;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public partial class OpticalTesterView : UserControl
    {
        public OpticalTesterView()
        {
            InitializeComponent();

            // The hosted view's grid and buttons name no source: the rows are the view model's FlexItems
            ui_tester._dataGridEditMode.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("FlexItems"));
            Message.SetAttach(ui_tester.Undo, "Undo");
            Message.SetAttach(ui_tester.Redo, "Redo");
        }
    }
}
