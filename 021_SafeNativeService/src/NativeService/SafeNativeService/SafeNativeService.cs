/*
 * Exposes native feature operations as a WCF service, where each contract operation passes its
 * arguments unchanged to one shared native features wrapper and returns that wrapper's result as
 * is. The service keeps no other state, and concurrent calls all reach the same wrapper.
 */
using System.Collections.Generic;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerShared.ReportGenerator;
using NativeFeatures;

namespace SafeNativeService
{
    [System.ServiceModel.ServiceContract]
    public interface ISafeNativeService
    {
        [System.ServiceModel.OperationContract]
        byte[] Analyze(byte[] data, AnalyzeSettings settings);

        [System.ServiceModel.OperationContract]
        byte[] Filter(byte[] data);

        [System.ServiceModel.OperationContract]
        string ChangeLinkMapSpan(string json, ChangedLinkMapSpanParameters parameters);

        /// <summary>
        /// Returns a composite object rather than bytes, so WCF must be able to serialize
        /// PdfOutput.
        /// </summary>
        [System.ServiceModel.OperationContract]
        PdfOutput GetPdfEmbeddedSorsAndPdfWithoutAttachments(byte[] data);

        [System.ServiceModel.OperationContract]
        string BuildLinkMap(List<SorTraceInfo> traces, double macrobendThreshold);

        [System.ServiceModel.OperationContract]
        SorCalculateData SorCalculate(byte[] data);
    }

    /// <summary>
    /// Single with Multiple means WCF serves every call from one instance without serializing
    /// calls, so any instance field added here must be synchronized by hand.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.Single,
        ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple)]
    public class SafeNativeService : ISafeNativeService
    {
        /// <summary>
        /// Static and created once at type initialization, this wrapper is shared by every request
        /// and thread, so its methods must tolerate concurrent calls.
        /// </summary>
        private static readonly INativeFeatures _nativeFeatures = new NativeFeaturesWrapper();

        public byte[] Analyze(byte[] data, AnalyzeSettings settings)
        {
            return _nativeFeatures.Analyze(data, settings);
        }

        public byte[] Filter(byte[] data)
        {
            return _nativeFeatures.Filter(data);
        }

        public string ChangeLinkMapSpan(string json, ChangedLinkMapSpanParameters parameters)
        {
            return _nativeFeatures.ChangeLinkMapSpan(json, parameters);
        }

        public PdfOutput GetPdfEmbeddedSorsAndPdfWithoutAttachments(byte[] data)
        {
            return _nativeFeatures.GetPdfEmbeddedSorsAndPdfWithoutAttachments(data);
        }

        public string BuildLinkMap(List<SorTraceInfo> traces, double macrobendThreshold)
        {
            return _nativeFeatures.BuildLinkMap(traces, macrobendThreshold);
        }

        public SorCalculateData SorCalculate(byte[] data)
        {
            return _nativeFeatures.SorCalculate(data);
        }
    }
}
