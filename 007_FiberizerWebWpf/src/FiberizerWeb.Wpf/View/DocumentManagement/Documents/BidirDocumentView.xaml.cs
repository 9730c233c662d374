/*
 * Code-behind of a WPF user control; construction only loads its XAML markup.
 */
using System.Windows.Controls;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public partial class BidirDocumentView : UserControl
    {
        public BidirDocumentView()
        {
            InitializeComponent();
        }
    }
}
