/*
 * Code-behind of a WPF user control; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Shared.Views.Settings
{
    public partial class OltsSettingsView : UserControl
    {
        public OltsSettingsView()
        {
            InitializeComponent();
        }
    }
}
