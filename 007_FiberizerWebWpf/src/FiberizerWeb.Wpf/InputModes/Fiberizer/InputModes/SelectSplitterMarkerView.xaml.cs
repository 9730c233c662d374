/*
 * Code-behind of a WPF user control whose constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Brasazo.SorExaminer.InputModes
{
    public partial class SelectSplitterMarkerView : UserControl
    {
        public SelectSplitterMarkerView()
        {
            InitializeComponent();
        }
    }
}
