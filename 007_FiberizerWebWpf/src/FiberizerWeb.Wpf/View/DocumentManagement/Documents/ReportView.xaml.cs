/*
 * Code-behind of a WPF user control whose constructor only loads the markup.
 */
using System.Windows.Controls;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public partial class ReportView : UserControl
    {
        public ReportView()
        {
            InitializeComponent();
        }
    }
}
