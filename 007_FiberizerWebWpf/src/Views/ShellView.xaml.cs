using System.Windows;
using FiberizerWeb.ViewModels;

namespace FiberizerWeb.Views
{
    public partial class ShellView : Window
    {
        public ShellView()
        {
            InitializeComponent();
        }

        // The shell starts once its window is up (the window manager has set the view model as the data context).
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is ShellViewModel shell)
                await shell.Init();
        }
    }
}
