// Stands in for WPF's System.Windows.ResourceDictionary (PresentationFramework) under Mono: an empty shell, so that the
// dictionaries deriving from it load.
namespace System.Windows
{
    public class ResourceDictionary
    {
    }
}
