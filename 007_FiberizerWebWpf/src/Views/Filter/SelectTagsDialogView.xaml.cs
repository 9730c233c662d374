/*
 * Only InitializeComponent runs here; all behaviour comes from the XAML markup.
 */
using System.Windows.Controls;

namespace FiberizerWeb.Views.Filter
{
    public partial class SelectTagsDialogView : UserControl
    {
        public SelectTagsDialogView()
        {
            InitializeComponent();
        }
    }
}
