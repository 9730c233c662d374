// Stands in for WPF's System.Windows.Media types the trace view and the scheme editor hold (PresentationCore) under Mono:
// empty shells, so that the types holding them load (EF6 reads every type of Fiberizer.dll when it looks for entity types).
namespace System.Windows.Media
{
    public class Geometry
    {
    }

    public class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
    }

    public class DoubleCollection
    {
    }

    public class Pen
    {
    }

    public class Typeface
    {
    }

    public struct Color
    {
    }

    public class FontFamily
    {
    }

    public class ImageSourceConverter
    {
    }
}
