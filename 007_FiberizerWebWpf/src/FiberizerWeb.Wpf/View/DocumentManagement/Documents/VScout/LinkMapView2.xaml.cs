/*
 * A WPF user control whose only code loads its XAML markup at construction.
 */
using System.Windows.Controls;

namespace FiberizerWeb.DocumentManagement.Documents.VScout
{
    public partial class LinkMapView2 : UserControl
    {
        public LinkMapView2()
        {
            InitializeComponent();
        }
    }
}
