/*
 * Request naming SOR files plus a threshold mode and thresholds. The span begin and end index and
 * length values may be left null.
 */
using System;
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiAnalyzeSettings
    {
        public List<Guid> SorFileIds { get; set; }
        public ApiAnalyzeThesholdMode Mode { get; set; }
        public ApiAnalyzeTheshold Thresholds { get; set; }
        public int? SpanBeginIndex { get; set; }
        public double? SpanBeginLength { get; set; }
        public int? SpanEndReverseIndex { get; set; }
        public double? SpanEndReverseLength { get; set; }
    }
}
