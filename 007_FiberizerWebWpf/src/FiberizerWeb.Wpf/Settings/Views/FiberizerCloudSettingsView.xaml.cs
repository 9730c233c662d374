using System.Windows.Controls;

namespace FiberizerWeb.Shared.Views.Settings
{
    public partial class FiberizerCloudSettingsView : UserControl
    {
        public FiberizerCloudSettingsView()
        {
            InitializeComponent();
        }
    }
}
