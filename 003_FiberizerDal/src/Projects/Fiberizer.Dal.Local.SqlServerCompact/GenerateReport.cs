/*
 * Describes a report generation request: an optional collection id, a name, output media, a
 * distance unit code, a locale and a list of templates. Each template carries its report id, file
 * ids, setting index and settings, plus view options such as zoom areas, pass/fail thresholds,
 * marker mode and bidirectional offsets.
 */
using System;
using System.Collections.Generic;

using FiberizerShared.ReportGenerator;
using InventoryProj.Common.PCL;
using Brasazo.PortableGeometry;

namespace Fiberizer.Dal.Models
{
    public class GenerateReport
    {
        public Guid? CollectionId { get; set; }
        public string Name { get; set; }
        public ReportMedia Media { get; set; }
        public int DistanceUnit { get; set; }
        public List<GenerateReportTemplate> Templates { get; set; }
        public string Locale { get; set; }
    }
    public class GenerateReportTemplate
    {
        public Guid ReportId { get; set; }
        public List<Guid> FileIds { get; set; }
        public int? SettingIndex { get; set; }
        public Dictionary<string, Object> Settings { get; set; }
        /// <summary>
        /// The Serialize attributes give orders 1, 2, 4 and 5; MarkersModeAndSettings carries none.
        /// </summary>
        [Serialize(Order = 1)]
        public Rect? DistanceZoomArea { get; set; }
        [Serialize(Order = 2)]
        public bool? ApplyPassFailThresholds { get; set; }
        public string MarkersModeAndSettings { get; set; }
        [Serialize(Order = 4)]
        public Rect? BidirZoomArea { get; set; }
        [Serialize(Order = 5)]
        public double[] BidirVerticalOffsets { get; set; }
    }
}
