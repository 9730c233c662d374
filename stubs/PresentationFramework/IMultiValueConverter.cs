// Stands in for WPF's System.Windows.Data.IMultiValueConverter (PresentationFramework) under Mono: an empty shell, so
// that the converters implementing it load.
namespace System.Windows.Data
{
    /// <summary>
    /// Lacks WPF's Convert and ConvertBack.
    /// </summary>
    public interface IMultiValueConverter
    {
    }
}
