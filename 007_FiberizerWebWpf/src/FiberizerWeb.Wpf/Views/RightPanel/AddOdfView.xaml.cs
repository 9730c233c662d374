/*
 * Code-behind of the add-ODF panel; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.RightPanel
{
    public partial class AddOdfView : UserControl
    {
        public AddOdfView()
        {
            InitializeComponent();
        }
    }
}
