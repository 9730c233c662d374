/*
 * Carries the inputs for creating a report: its id and name, the ids of the files it covers, the
 * output media, an optional setting index and a dictionary of named settings.
 */
using System;
using System.Collections.Generic;
using FiberizerShared.ReportGenerator;

namespace Fiberizer.Dal.Models
{
    public class CreateReportModel
    {
        public Guid ReportId { get; set; }
        public string ReportName { get; set; }
        public List<Guid> FileIds { get; set; }
        public ReportMedia ReportMedia { get; set; }
        public int? SettingIndex { get; set; }
        public Dictionary<string, Object> Settings { get; set; }
    }
}
