// Stands in for WPF's System.Windows.Thickness (PresentationFramework) under Mono: an empty shell, so that the types
// holding one load.
namespace System.Windows
{
    /// <summary>
    /// Lacks WPF's Left, Top, Right, Bottom.
    /// </summary>
    public struct Thickness
    {
    }
}
