/*
 * Code-behind that only loads the view's XAML markup when constructed.
 */
using System.Windows.Controls;

namespace Brasazo.SorExaminer.InputModes
{
    public partial class TwoMarkersView : UserControl
    {
        public TwoMarkersView()
        {
            InitializeComponent();
        }
    }
}
