// Stands in for WPF's System.Windows.Visibility (PresentationCore) under Mono: the enum the scheme editor's
// PropertiesTabsViewModel keeps in a field, so that the class loads in the tests.
namespace System.Windows
{
    public enum Visibility : byte
    {
        Visible,
        Hidden,
        Collapsed
    }
}
