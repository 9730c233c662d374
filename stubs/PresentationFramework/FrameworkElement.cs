// Stands in for WPF's System.Windows.FrameworkElement (PresentationFramework) under Mono: an empty shell on Mono's
// DependencyObject, so that the behaviours attached to it (Behavior<FrameworkElement>) load.
namespace System.Windows
{
    public class FrameworkElement : DependencyObject
    {
    }
}
