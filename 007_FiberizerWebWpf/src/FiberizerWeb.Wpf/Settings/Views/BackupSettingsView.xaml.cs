/*
 * Code-behind of a WPF user control; InitializeComponent loads its XAML-declared content.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Shared.Views.Settings
{
    public partial class BackupSettingsView : UserControl
    {
        public BackupSettingsView()
        {
            InitializeComponent();
        }
    }
}
