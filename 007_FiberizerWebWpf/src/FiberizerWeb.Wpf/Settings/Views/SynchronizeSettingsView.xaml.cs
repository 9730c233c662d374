/*
 * A WPF user control whose constructor only loads the content its XAML declares.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Shared.Views.Settings
{
    public partial class SynchronizeSettingsView : UserControl
    {
        public SynchronizeSettingsView()
        {
            InitializeComponent();
        }
    }
}
