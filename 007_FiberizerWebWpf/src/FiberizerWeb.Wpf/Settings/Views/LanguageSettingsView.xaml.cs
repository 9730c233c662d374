/*
 * A WPF user control whose constructor only loads the elements declared in XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Shared.Views.Settings
{
    public partial class LanguageSettingsView : UserControl
    {
        public LanguageSettingsView()
        {
            InitializeComponent();
        }
    }
}
