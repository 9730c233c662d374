/*
 * A WPF user control with no logic beyond loading its XAML markup.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Shared.Views.Settings
{
    public partial class OtdrSettingsView : UserControl
    {
        public OtdrSettingsView()
        {
            InitializeComponent();
        }
    }
}
