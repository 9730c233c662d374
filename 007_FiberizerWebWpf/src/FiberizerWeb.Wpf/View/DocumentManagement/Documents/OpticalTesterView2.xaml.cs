/*
 * Code-behind of a WPF user control; its constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.DocumentManagement.Documents
{
    public partial class OpticalTesterView2 : UserControl
    {
        public OpticalTesterView2()
        {
            InitializeComponent();
        }
    }
}
