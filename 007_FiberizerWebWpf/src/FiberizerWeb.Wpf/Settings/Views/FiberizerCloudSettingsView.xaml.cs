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
        // it: a server's saved credentials, signing out) and sets it as the user types.
        private void OnPasswordLoaded(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            if (!(DataContext is FiberizerCloudSettingsViewModel model))
                return;
            _showPassword = (s, a) =>
            {
                if (a.PropertyName == nameof(model.Password) && box.Password != (model.Password ?? string.Empty))
                    box.Password = model.Password ?? string.Empty;
            };
            _showPassword(model, new PropertyChangedEventArgs(nameof(model.Password)));
            model.PropertyChanged += _showPassword;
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
