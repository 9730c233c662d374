/*
 * Contract for the native trace operations. Byte arrays go into Analyze, Filter and SorCalculate,
 * link maps come back as JSON strings, and a PDF is split into its embedded SOR files and the PDF
 * without them.
 */
using System.Collections.Generic;
using FiberizerShared.ReportGenerator;

namespace FiberizerShared.Abstract
{
    public interface INativeFeatures
    {
        byte[] Analyze(byte[] data, AnalyzeSettings settings);

        byte[] Filter(byte[] data);

        string ChangeLinkMapSpan(string json, ChangedLinkMapSpanParameters parameters);

        PdfOutput GetPdfEmbeddedSorsAndPdfWithoutAttachments(byte[] data);

        string BuildLinkMap(List<SorTraceInfo> traces, double macrobendThreshold);

        SorCalculateData SorCalculate(byte[] data);
    }
}
