/*
 * A WPF user control whose constructor only builds its XAML-declared content.
 */
using System.Windows.Controls;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public partial class FiberscopeView : UserControl
    {
        public FiberscopeView()
        {
            InitializeComponent();
        }
    }
}
