// Stands in for WPF's System.Windows.Media Geometry, Brush and Color (PresentationCore) under Mono: empty shells, so that
// the view models holding them load (EF6 reads every type of Fiberizer.dll when it looks for entity types).
namespace System.Windows.Media
{
    public class Geometry
    {
    }

    public class Brush
    {
    }

    public struct Color
    {
    }
}
