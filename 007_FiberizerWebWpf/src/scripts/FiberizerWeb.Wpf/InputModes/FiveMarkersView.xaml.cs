/*
 * Code-behind that only loads the control's XAML markup.
 */
using System.Windows.Controls;

namespace Brasazo.SorExaminer.InputModes
{
    public partial class FiveMarkersView : UserControl
    {
        public FiveMarkersView()
        {
            InitializeComponent();
        }
    }
}
