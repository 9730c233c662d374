using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using FiberizerWeb.Shared.ViewModels.Settings;

namespace FiberizerWeb.Shared.Views.Settings
{
    public partial class FiberizerCloudSettingsView : UserControl
    {
        private PropertyChangedEventHandler _showPassword;

        public FiberizerCloudSettingsView()
        {
            InitializeComponent();
        }

        // A PasswordBox's password can't be bound: the box shows the view model's Password (also when the model changes
        // it: a server's saved credentials, signing out) and sets it as the user types. (The box is kept as an object:
        // the tests' WPF shells have no PasswordBox type.)
        private void OnPasswordLoaded(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is FiberizerCloudSettingsViewModel model))
                return;
            _showPassword = (s, a) =>
            {
                if (a.PropertyName == nameof(model.Password))
                    ShowPassword(sender, model.Password);
            };
            ShowPassword(sender, model.Password);
            model.PropertyChanged += _showPassword;
        }

        private static void ShowPassword(object box, string password)
        {
            var passwordBox = (PasswordBox)box;
            if (passwordBox.Password != (password ?? string.Empty))
                passwordBox.Password = password ?? string.Empty;
        }

        private void OnPasswordUnloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is FiberizerCloudSettingsViewModel model)
                model.PropertyChanged -= _showPassword;
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is FiberizerCloudSettingsViewModel model)
                model.Password = ((PasswordBox)sender).Password;
        }
    }
}
