/*
 * A WPF user control with no code beyond loading its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public partial class PdfView : UserControl
    {
        public PdfView()
        {
            InitializeComponent();
        }
    }
}
