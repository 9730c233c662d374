/*
 * Code-behind of the project settings panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class ProjectSettingsView : UserControl
    {
        public ProjectSettingsView()
        {
            InitializeComponent();
        }
    }
}
