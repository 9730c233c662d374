/*
 * Holds a trace identifier string together with an array of report views.
 */
namespace FiberizerReport
{
    internal sealed class SorTraceIdGroup
    {
        public string TraceId { get; set; }

        public SorDataReportView[] Traces { get; set; }
    }
}
