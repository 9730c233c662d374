// Stands in for WPF's System.Windows.Media types (PresentationCore) under Mono: empty shells of the types the report
// classes hold, so that they load in the tests: the trace colour of a report input (005 ReportInput,
// ImageGetterInput), and the fields of 001 MpoViewDrawer, a local of 005 ReportGenerator's AddData.
namespace System.Windows.Media
{
    public struct Color
    {
    }

    public class ImageSourceConverter
    {
    }

    public class SolidColorBrush
    {
    }

    public class Pen
    {
    }

    public class Typeface
    {
    }
}
