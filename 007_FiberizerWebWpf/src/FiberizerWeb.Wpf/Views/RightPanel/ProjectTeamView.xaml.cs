/*
 * Code-behind of the project team panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class ProjectTeamView : UserControl
    {
        public ProjectTeamView()
        {
            InitializeComponent();
        }
    }
}
