using System.Windows.Media;

namespace Brasazo.SorExaminer
{
    // How a file shows its trace: name, colour and vertical offset (the offset is kept with the file).
    public interface ISorTraceSettings
    {
        string Name { get; }

        Color? TraceColor { get; }

        double VerticalOffset { get; set; }
    }
}
