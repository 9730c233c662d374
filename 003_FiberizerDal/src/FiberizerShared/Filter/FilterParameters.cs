using System;
using System.Collections.Generic;
using Fiberizer.Dal.Utils;

namespace FiberizerShared.Filter
{
    /// <summary>
    /// A saved file filter (Filter.Body holds its XML): a file passes when it matches one value of each non-empty list.
    /// </summary>
    public class FilterParameters
    {
        public class DateTimePeriod
        {
            public DateTime From { get; set; }

            public DateTime To { get; set; }
        }

        public List<string> FileNameParts { get; set; } = new List<string>();

        public List<Guid> TagIds { get; set; } = new List<Guid>();

        public List<RelationType> RelationTypes { get; set; } = new List<RelationType>();

        public List<DateTimePeriod> LastModificationPeriods { get; set; } = new List<DateTimePeriod>();

        public List<double> NominalWaveLengths { get; set; } = new List<double>();

        public List<Guid> CableIds { get; set; } = new List<Guid>();

        public List<Guid> LocationIds { get; set; } = new List<Guid>();

        /// <summary>
        /// Whether a criterion only SOR files have is set.
        /// </summary>
        public bool IsFilterBySor => NominalWaveLengths.Count > 0 || CableIds.Count > 0 || LocationIds.Count > 0;

        public string ToXmlString()
        {
            return XDocumentSerializer.SerializeToXml(this).ToString();
        }
    }
}
