using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using C1.WPF.FlexGrid;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public partial class OpticalTesterView : UserControl
    {
        public OpticalTesterView()
        {
            InitializeComponent();

            // The hosted view's grids name no source and no columns: the properties grid shows Props, the results grid
            // the FlexItems in the 13 columns its code-behind hides by index (4-7 A-B, 8-11 B-A, 12 pass/fail) and whose
            // headers it translates (Loss, RefP, Power, ORL)
            ((Grid)ui_tester.Content).Children.OfType<C1FlexGrid>().First().SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Props"));
            var grid = ui_tester._dataGridEditMode;
            grid.AutoGenerateColumns = false;
            var columns = new[]
            {
                "#", "Group.Id", "Note", "Group.Note", "Date", "DateTime", "nm", "Wavelength",
                "Loss", "AbLoss", "RefP", "AbReference", "Power", "AbPower", "ORL", "AbOrl",
                "Loss", "BaLoss", "RefP", "BaReference", "Power", "BaPower", "ORL", "BaOrl",
                "Pass", "IsPass"
            };
            for (var i = 0; i < columns.Length; i += 2)
                grid.Columns.Add(new DataGridTextColumn { Header = columns[i], Binding = new Binding(columns[i + 1]) });
            grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("FlexItems"));
        }
    }
}
