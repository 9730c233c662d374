/*
 * A settable holder for one report source: its file name, raw bytes, an optional filter flag, a
 * paired input, a GPS location and a trace color.
 */
using FiberizerApi.Shared.Models;
using System.Windows.Media;

namespace FiberizerReport
{
    public class ReportInput : IReportInput
    {
        public string FileName { get; set; }

        public byte[] Data { get; set; }

        public bool? EnableFilter { get; set; }

        public ReportInput PairedInput { get; set; }

        public ApiGpsLocation Gps { get; set; }

        public Color TraceColor { get; set; }
    }
}
