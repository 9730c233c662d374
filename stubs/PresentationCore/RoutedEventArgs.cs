// Stands in for WPF's System.Windows.RoutedEventArgs (PresentationCore) under Mono: an empty shell, so that the
// signatures of the window event handlers resolve.
namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
    }
}
