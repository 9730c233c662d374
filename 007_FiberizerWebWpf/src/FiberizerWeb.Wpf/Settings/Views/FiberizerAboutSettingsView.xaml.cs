/*
 * Code-behind of a WPF user control: the constructor only calls InitializeComponent to load the
 * XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Shared.Views.Settings
{
    public partial class FiberizerAboutSettingsView : UserControl
    {
        public FiberizerAboutSettingsView()
        {
            InitializeComponent();
        }
    }
}
