using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Fiberizer.Dal.Utils;
using FiberizerApi.DAL.Models.FileType;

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

            // A period that holds no moment (it ends before it begins).
            public bool IsEmpty() => From > To;

            public override bool Equals(object obj) => obj is DateTimePeriod p && p.From == From && p.To == To;

            public override int GetHashCode() => From.GetHashCode() ^ To.GetHashCode();
        }

        public List<string> FileNameParts { get; set; } = new List<string>();

        public List<Guid> TagIds { get; set; } = new List<Guid>();

        public List<RelationType> RelationTypes { get; set; } = new List<RelationType>();

        public List<DateTimePeriod> LastModificationPeriods { get; set; } = new List<DateTimePeriod>();

        public List<double> NominalWaveLengths { get; set; } = new List<double>();

        public List<Guid> CableIds { get; set; } = new List<Guid>();

        public List<Guid> LocationIds { get; set; } = new List<Guid>();

        /// <summary>
        /// The file types a file must have (the app's filter panel; none set: any type).
        /// </summary>
        public List<FileType> FileTypeFilters { get; set; } = new List<FileType>();

        /// <summary>
        /// Whether no criterion is set (every file passes).
        /// </summary>
        public bool IsEmpty()
        {
            return FileNameParts.Count == 0 && TagIds.Count == 0 && RelationTypes.Count == 0 && LastModificationPeriods.Count == 0
                   && NominalWaveLengths.Count == 0 && CableIds.Count == 0 && LocationIds.Count == 0 && FileTypeFilters.Count == 0;
        }

        /// <summary>
        /// Whether a criterion only SOR files have is set.
        /// </summary>
        public bool IsFilterBySor => NominalWaveLengths.Count > 0 || CableIds.Count > 0 || LocationIds.Count > 0;

        public string ToXmlString()
        {
            return XDocumentSerializer.SerializeToXml(this).ToString();
        }
    }

    public static class FilterParametersExtensions
    {
        /// <summary>
        /// A filter back from its XML (ToXmlString); an empty filter for no text.
        /// </summary>
        public static FilterParameters ToFilterParameters(this string xml)
        {
            return string.IsNullOrWhiteSpace(xml) ? new FilterParameters() : XDocumentSerializer.DeserializeFromXml<FilterParameters>(XDocument.Parse(xml));
        }
    }
}
