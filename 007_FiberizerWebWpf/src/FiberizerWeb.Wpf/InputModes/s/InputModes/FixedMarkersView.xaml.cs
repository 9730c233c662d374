/*
 * A WPF user control whose constructor only builds the content its XAML declares.
 */
using System.Windows.Controls;

namespace Brasazo.SorExaminer.InputModes
{
    public partial class FixedMarkersView : UserControl
    {
        public FixedMarkersView()
        {
            InitializeComponent();
        }
    }
}
