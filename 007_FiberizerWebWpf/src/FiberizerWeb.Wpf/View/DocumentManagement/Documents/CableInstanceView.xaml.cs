/*
 * A WPF user control whose only code loads its XAML at construction.
 */
using System.Windows.Controls;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public partial class CableInstanceView : UserControl
    {
        public CableInstanceView()
        {
            InitializeComponent();
        }
    }
}
