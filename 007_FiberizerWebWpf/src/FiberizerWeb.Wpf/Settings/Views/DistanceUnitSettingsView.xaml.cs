/*
 * A WPF user control whose only code loads its XAML markup at construction.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Shared.Views.Settings
{
    public partial class DistanceUnitSettingsView : UserControl
    {
        public DistanceUnitSettingsView()
        {
            InitializeComponent();
        }
    }
}
