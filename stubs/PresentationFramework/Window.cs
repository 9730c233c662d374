// Stands in for WPF's System.Windows.Window (PresentationFramework) under Mono: an empty shell, so that the views
// deriving from it load. No window is made from it.
namespace System.Windows
{
    public class Window
    {
    }
}
