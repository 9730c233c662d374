/*
 * A WPF user control whose constructor only calls InitializeComponent to load the XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public partial class SingleTraceDocumentView : UserControl
    {
        public SingleTraceDocumentView()
        {
            InitializeComponent();
        }
    }
}
