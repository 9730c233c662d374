/*
 * Ids of files, collections and report templates to pack into a zip. The Has properties are false
 * for both null and empty lists.
 */
using System;
using System.Collections.Generic;

namespace FiberizerApi.Shared.Models
{
    public class ApiZip
    {
        public List<Guid> Files { get; set; }

        public List<Guid> Collections { get; set; }

        public List<Guid> ReportTemplates { get; set; }

        /// <summary>
        /// True only when the list exists and has at least one id.
        /// </summary>
        public bool HasFiles => Files != null && Files.Count > 0;

        public bool HasCollections => Collections != null && Collections.Count > 0;

        public bool HasReportTemplates => ReportTemplates != null && ReportTemplates.Count > 0;
    }
}
