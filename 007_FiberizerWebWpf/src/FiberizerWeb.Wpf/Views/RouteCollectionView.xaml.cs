/*
 * Code-behind of the route collection view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views
{
    public partial class RouteCollectionView : UserControl
    {
        public RouteCollectionView()
        {
            InitializeComponent();
        }
    }
}
