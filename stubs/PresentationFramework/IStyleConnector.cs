// Stands in for WPF's System.Windows.Markup.IStyleConnector (PresentationFramework) under Mono: an empty shell, so that the
// views implementing it (XAML with event setters in styles) load.
namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
    }
}
