using System.Windows.Controls;
using FiberizerWeb.ViewModels.Dialogs;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class FceListDialogView : UserControl
    {
        public FceListDialogView()
        {
            InitializeComponent();
            // The view model makes the grid read-only on its default servers' rows.
            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is FceListDialogViewModel model)
                    model.UiDataGrid = Connections;
            };
        }
    }
}
