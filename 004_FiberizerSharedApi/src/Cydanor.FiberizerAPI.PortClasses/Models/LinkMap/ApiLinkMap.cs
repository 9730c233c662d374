using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace FiberizerApi.Shared.Models.LinkMap
{
    public class ApiLinkMap
    {
        [JsonProperty(Order = 0)]
        public ApiLinkMapAnalysisParameters AnalysisParameters { set; get; }

        [JsonProperty(Order = 1)]
        public object Extras { set; get; }

        [JsonProperty(Order = 2)]
        public ApiLinkMapMeasurementPlan MeasurementPlan { set; get; }

        [JsonProperty(Order = 3)]
        public string NetworkType { set; get; }

        [JsonProperty(Order = 4)]
        public List<ApiLinkMapNode> Nodes { set; get; }

        [JsonProperty(Order = 5)]
        public ApiLinkMapOpmMeasurement OpmMeasurement { set; get; }

        [JsonProperty(Order = 6)]
        public List<ApiLinkMapParameters> Parameters { set; get; }

        [JsonProperty(Order = 7)]
        public ApiLinkMapPonParameters PonParameters { set; get; }

        [JsonProperty(Order = 8)]
        public double PonSplitterRatio { set; get; }

        [JsonProperty(Order = 9)]
        public List<ApiLinkMapSourceTrace> SourceTraces { set; get; }

        [JsonProperty(Order = 10)]
        public ApiLinkMapSpanParameters  SpanParameters { set; get; }

        [JsonProperty(Order = 11)]
        public List<ApiLinkMapSpanTotal> SpanTotals { set; get; }

        [JsonProperty(Order = 12)]
        public ApiLinkMapThresholds Thresholds { set; get; }

        [JsonProperty(Order = 13)]
        public List<ApiLinkMapTotalThresholdsCheckResult> TotalThresholdsCheckResult { set; get; }

        [JsonProperty(Order = 14)]
        public string Version { set; get; }
    }

    public class ApiLinkMapAnalysisParameters
    {
        public double? EndOfFiberLoss { set; get; }
        public double? MacrobendLoss { set; get; }
        public double Reflectance { set; get; }
        public double SpliceLoss { set; get; }
    }

    public class ApiLinkMapChangeset
    {
        public ApiLinkMapNodeChangeset[] Nodes { set; get; }

        public ApiLinkMapParameters[] Parameters { set; get; }

        public ApiLinkMapSpanParameters SpanParameters { set; get; }

        public ApiLinkMapSpanTotal[] SpanTotals { set; get; }

        public ApiLinkMapTotalThresholdsCheckResult[] TotalThresholdsCheckResult { set; get; }
    }

    public class ApiLinkMapEvent : IApiLinkMapEvent
    {
        [JsonProperty(Order = 0)]
        public bool Dwdm { set; get; }

        [JsonProperty(Order = 1)]
        public double? Level { set; get; }

        [JsonProperty(Order = 2)]
        public double? Loss { set; get; }

        [JsonProperty(Order = 3)]
        public List<ApiLinkMapMergedEvent> Merged { set; get; }

        [JsonProperty(Order = 4)]
        public double Position { set; get; }

        [JsonProperty(Order = 5)]
        public double PreciseWavelength { set; get; }

        [JsonProperty(Order = 6)]
        public double Reflectance { set; get; }

        [JsonProperty(Order = 7)]
        public ApiLinkMapReflectanceType ReflectanceType { set; get; }

        [JsonProperty(Order = 8)]
        public double SectionLength { set; get; }

        [JsonProperty(Order = 9)]
        public double? SectionLoss { set; get; }

        [JsonProperty(Order = 10)]
        public ApiLinkMapThresholdsCheckResult ThresholdsCheckResult { set; get; }

        [JsonProperty(Order = 11)]
        public int? Wavelength { set; get; }
    }

    public class ApiLinkMapEventThresholds
    {
        public List<Threshold> Thresholds { set; get; }

        public class Threshold
        {
            public double Attenuation { set; get; }

            public double ConnectorLoss { set; get; }

            public double Reflectance { set; get; }

            public double SpliceLoss { set; get; }

            public double TotalLoss { set; get; }

            public double TotalOrl { set; get; }

            public int Wavelength { set; get; }
        }
    }

    public static class ApiLinkMapEx
    {
        public static ApiLinkMap FixWeldingToSplice(this ApiLinkMap linkMap)
        {
            if (linkMap?.Nodes != null)
                foreach (var n in linkMap.Nodes)
                {
                    if (string.Equals(n.Type, "Welding", StringComparison.OrdinalIgnoreCase))
                        n.Type = "splice";
                }

            return linkMap;
        }

        public static void UpdateWithApiChangeset(this ApiLinkMap apiLinkMap,
                                                               ApiLinkMapChangeset changeset)
        {
            if (changeset == null)
                return;

            if (changeset.Parameters != null)
            {
                foreach (var changesetParameter in changeset.Parameters)
                {
                    var p = apiLinkMap.Parameters.SingleOrDefault(x => x.Wavelength == changesetParameter.Wavelength);

                    if (p != null)
                    {
                        p.BackscatteringCoeff = changesetParameter.BackscatteringCoeff;
                        p.RefractiveIndex = changesetParameter.RefractiveIndex;
                    }
                }
            }

            if (changeset.Nodes != null && changeset.Nodes.Length == apiLinkMap.Nodes.Count)
            {
                for (var i = 0; i < changeset.Nodes.Length; i++)
                {
                    if (i != 0 && i != changeset.Nodes.Length - 1)
                    {
                        apiLinkMap.Nodes[i].Type = changeset.Nodes[i].Type;
                    }

                    apiLinkMap.Nodes[i].Comment = changeset.Nodes[i].Comment;
                }
            }

            if (changeset.SpanParameters != null)
            {
                apiLinkMap.SpanParameters = changeset.SpanParameters;
            }

            if (changeset.SpanTotals != null)
            {
                apiLinkMap.SpanTotals = changeset.SpanTotals.ToList();
            }

            if (changeset.TotalThresholdsCheckResult != null)
            {
                apiLinkMap.TotalThresholdsCheckResult = changeset.TotalThresholdsCheckResult.ToList();
            }
        }
    }

    public enum ApiLinkMapReflectanceType
    {
        Tiny,
        Normal,
        Huge,
        None,
        NoReflectance = None
    }

    public class ApiLinkMapMeasurementPlan
    {
        public string Id { get; set; }

        public string Name { get; set; }
    }

    public class ApiLinkMapMergedEvent : IApiLinkMapEvent
    {
        [JsonProperty(Order = 0)]
        public bool Dwdm { set; get; }

        [JsonProperty(Order = 1)]
        public double? Level { get; set; }

        [JsonProperty(Order = 2)]
        public double? Loss { set; get; }

        [JsonProperty(Order = 3)]
        public double Position { set; get; }

        [JsonProperty(Order = 4)]
        public double PreciseWavelength { set; get; }

        [JsonProperty(Order = 5)]
        public double Reflectance { set; get; }

        [JsonProperty(Order = 6)]
        public ApiLinkMapReflectanceType ReflectanceType { set; get; }

        [JsonProperty(Order = 7)]
        public double SectionLength { set; get; }

        [JsonProperty(Order = 8)]
        public double? SectionLoss { set; get; }

        [JsonProperty(Order = 9)]
        public ApiLinkMapThresholdsCheckResult ThresholdsCheckResult { set; get; }

        [JsonProperty(Order = 10)]
        public int? Wavelength { set; get; }
    }

    public class ApiLinkMapMuxThresholds
    {
        public MuxThresholds Thresholds { set; get; }

        public class MuxThresholds
        {
            public double? CoexLoss { set; get; }

            public double? DwdmMuxLoss { set; get; }

            public double? MuxLoss { set; get; }
        }
    }

    public class ApiLinkMapNode
    {
        [JsonProperty(Order = 0)]
        public string Comment { set; get; }

        [JsonProperty(Order = 1)]
        public List<ApiLinkMapEvent> Events { set; get; }

        [JsonProperty(Order = 2)]
        public int? SplitterRatio { set; get; }

        [JsonProperty(Order = 3)]
        public int? SplitterInRatio { set; get; }

        [JsonProperty(Order = 4)]
        public int? SplitterOutRatio { set; get; }

        [JsonProperty(Order = 5)]
        public string Type { set; get; }

        [JsonProperty(Order = 6)]
        public List<string> Types { set; get; }
    }

    public class ApiLinkMapNodeChangeset
    {
        public string Type { get; set; }
        public string Comment { get; set; }
    }

    public class ApiLinkMapOpmMeasurement
    {
        public List<ApiLinkMapOpmMeasurementEntry> Entries { set; get; }
    }

    public class ApiLinkMapOpmMeasurementEntry
    {
        public double Power { set; get; }

        public int Wavelength { set; get; }
    }

    public class ApiLinkMapParameters
    {
        public double BackscatteringCoeff { set; get; }
        public double RefractiveIndex { set; get; }
        public int Wavelength { set; get; }
    }

    public class ApiLinkMapPonParameters
    {
        public int FirstSplitterInRatio { set; get; }
        public int FirstSplitterOutRatio { set; get; }
        public int SecondSplitterInRatio { set; get; }
        public int SecondSplitterOutRatio { set; get; }
        public string Type { set; get; }
    }

    public class ApiLinkMapSettings
    {
        public List<Guid> SorFileIds { set; get; }

        public double MacrobendThreshold { set; get; }
    }

    public class ApiLinkMapSourceTrace
    {
        public double AcquisitionRange { set; get; }
        public ApiLinkMapAnalysisParameters AnalysisParameters { set; get; }
        public bool AutoMeasurement { set; get; }

        public double BackscatteringCoeff { set; get; }

        public int MeasurementTime { set; get; }

        public string Name { set; get; }

        public bool OptimalDeadZone { set; get; }

        public ApiLinkMapPonParameters PonParameters { set; get; }

        public int PulseWidth { set; get; }

        public double RefractiveIndex { set; get; }

        public double Resolution { set; get; }

        public ApiLinkMapSpanParameters SpanParameters { set; get; }

        public double? TotalLoss { set; get; }

        public int Wavelength { set; get; }
    }

    public class ApiLinkMapSpanParameters
    {
        public double BeginCompensatedLoss { set; get; }
        public bool BeginIncludesEventLoss { set; get; }
        public int BeginIndex { set; get; }
        public int BeginSubIndex { set; get; }
        public double EndCompensatedLoss { set; get; }
        public bool EndIncludesEventLoss { set; get; }
        public int EndIndex { set; get; }
        public int EndSubIndex { set; get; }
    }

    public class ApiLinkMapSpanTotal
    {
        public double Length { set; get; }
        public double Loss { set; get; }
        public double Orl { set; get; }
        public int Wavelength { set; get; }
    }

    public class ApiLinkMapSplitterThresholds
    {
        public Threshold[] Thresholds { set; get; }

        public class Threshold
        {
            public int InRatio { set; get; }

            public double MaxLoss { set; get; }

            public double MinLoss { set; get; }

            public int OutRatio { set; get; }
        }
    }

    public class ApiLinkMapThresholds
    {
        public ApiLinkMapEventThresholds EventThresholds { set; get; }

        public ApiLinkMapMuxThresholds MuxThresholds { set; get; }

        public ApiLinkMapSplitterThresholds SplitterThresholds { set; get; }
    }

    public class ApiLinkMapThresholdsCheckResult
    {
        public bool Attenuation { set; get; }

        public bool Loss { set; get; }

        public bool Reflectance { set; get; }
    }

    public class ApiLinkMapTotalThresholdsCheckResult
    {
        public bool Length { set; get; }

        public bool Loss { set; get; }

        public bool Orl { set; get; }

        public int Wavelength { set; get; }
    }
}
