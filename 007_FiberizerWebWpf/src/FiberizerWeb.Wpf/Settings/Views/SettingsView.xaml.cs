/*
 * Code-behind of a WPF user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Shared.Views.Settings
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
