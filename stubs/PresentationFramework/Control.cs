// Stands in for WPF's System.Windows.Controls.Control (PresentationFramework) under Mono: an empty shell, so that types
// naming a control (Controller's List<MarkerBase>) load in the tests. No control is made from it.
namespace System.Windows.Controls
{
    public class Control
    {
    }
}
