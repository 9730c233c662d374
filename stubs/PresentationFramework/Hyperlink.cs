// Stands in for WPF's System.Windows.Documents.Hyperlink (PresentationFramework) under Mono: an empty shell on Mono's
// DependencyObject, so that the behaviours attached to it (Behavior<Hyperlink>) load.
namespace System.Windows.Documents
{
    public class Hyperlink : DependencyObject
    {
    }
}
