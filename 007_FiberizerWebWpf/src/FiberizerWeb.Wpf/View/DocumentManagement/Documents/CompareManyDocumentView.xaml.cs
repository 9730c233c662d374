/*
 * Code-behind of a WPF user control: InitializeComponent in the constructor loads the XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public partial class CompareManyDocumentView : UserControl
    {
        public CompareManyDocumentView()
        {
            InitializeComponent();
        }
    }
}
