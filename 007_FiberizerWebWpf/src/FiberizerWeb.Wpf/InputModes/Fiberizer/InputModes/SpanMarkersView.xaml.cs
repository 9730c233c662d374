/*
 * Code-behind of a WPF user control; construction only loads its XAML.
 */
using System.Windows.Controls;

namespace Brasazo.SorExaminer.InputModes
{
    public partial class SpanMarkersView : UserControl
    {
        public SpanMarkersView()
        {
            InitializeComponent();
        }
    }
}
