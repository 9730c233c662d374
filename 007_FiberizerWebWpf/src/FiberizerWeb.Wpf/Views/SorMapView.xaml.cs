/*
 * Code-behind of the SOR map view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views
{
    public partial class SorMapView : UserControl
    {
        public SorMapView()
        {
            InitializeComponent();
        }
    }
}
