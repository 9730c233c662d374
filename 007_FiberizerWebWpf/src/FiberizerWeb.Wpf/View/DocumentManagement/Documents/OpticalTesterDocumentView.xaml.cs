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
            Tester._dataGridEditMode.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("FlexItems"));
            Message.SetAttach(Tester.Undo, "Undo");
            Message.SetAttach(Tester.Redo, "Redo");
        }
    }
}
