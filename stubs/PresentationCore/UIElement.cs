// Stands in for WPF's System.Windows.UIElement (PresentationCore) under Mono: an empty shell on Mono's DependencyObject,
// so that the types deriving from it or holding one load.
namespace System.Windows
{
    public class UIElement : DependencyObject
    {
    }
}
