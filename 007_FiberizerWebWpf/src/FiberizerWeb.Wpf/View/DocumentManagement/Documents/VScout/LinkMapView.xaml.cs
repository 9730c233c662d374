/*
 * Code-behind of a WPF user control; construction only loads the XAML-declared elements.
 */
using System.Windows.Controls;

namespace FiberizerWeb.DocumentManagement.Documents.VScout
{
    public partial class LinkMapView : UserControl
    {
        public LinkMapView()
        {
            InitializeComponent();
        }
    }
}
