// Stands in for ComponentOne C1.WPF.PdfViewer: C1PdfViewer, whose assembly 007 FilesPanelViewModel looks into by reflection
// (its PdfObject is not here, so that lookup finds nothing); a plain control that shows nothing.
using System.Windows.Controls;

namespace C1.WPF.PdfViewer
{
    public class C1PdfViewer : Control
    {
    }
}
