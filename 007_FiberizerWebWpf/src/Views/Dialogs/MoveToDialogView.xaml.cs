using System.Windows;
using System.Windows.Controls;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.MoveDialog;

namespace FiberizerWeb.Views.Dialogs
{
    public partial class MoveToDialogView : UserControl
    {
        public MoveToDialogView()
        {
            InitializeComponent();
        }

        // A TreeView's selected item can't be bound: hand it to the view model.
        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is MoveToDialogViewModel viewModel)
                viewModel.SelectedCollection = e.NewValue as CheckableTagViewModel;
        }
    }
}
