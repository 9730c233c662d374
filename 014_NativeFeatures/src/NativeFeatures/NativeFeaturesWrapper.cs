/*
 * Implements INativeFeatures by forwarding every call to NativeFeaturesLoader.Instance. PDF
 * attachment splitting goes to its PdfManip, while analysis, filtering, link-map building and
 * editing, and sor calculations go to its AutoAnalyser. The wrapper keeps no state of its own.
 */
using System.Collections.Generic;
using FiberizerShared.Abstract;
using FiberizerShared.ReportGenerator;

namespace NativeFeatures
{
    public sealed class NativeFeaturesWrapper : INativeFeatures
    {
        public byte[] Analyze(byte[] data, AnalyzeSettings settings) => NativeFeaturesLoader.Instance.AutoAnalyser.Analyze(data, settings);

        public byte[] Filter(byte[] data) => NativeFeaturesLoader.Instance.AutoAnalyser.Filter(data);

        public string ChangeLinkMapSpan(string json, ChangedLinkMapSpanParameters parameters) => NativeFeaturesLoader.Instance.AutoAnalyser.ChangeLinkMapSpan(json, parameters);

        public PdfOutput GetPdfEmbeddedSorsAndPdfWithoutAttachments(byte[] data) => NativeFeaturesLoader.Instance.PdfManip.GetPdfEmbeddedSorsAndPdfWithoutAttachments(data);

        public string BuildLinkMap(List<FiberizerShared.SorTraceInfo> traces, double macrobendThreshold) => NativeFeaturesLoader.Instance.AutoAnalyser.BuildLinkMap(traces, macrobendThreshold);

        public FiberizerShared.SorCalculateData SorCalculate(byte[] data) => NativeFeaturesLoader.Instance.AutoAnalyser.SorCalculate(data);
    }
}
