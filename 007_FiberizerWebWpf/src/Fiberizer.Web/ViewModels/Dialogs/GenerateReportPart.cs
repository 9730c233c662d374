/*
 * Holds the state of one report-generation choice: the files, the enabled report tags, the
 * selected tag, and per-tag settings lists and chosen settings keyed by tag Id. The constructor
 * filters the tags and picks a default, and leaves both maps empty, so callers must fill them
 * before the getters return anything. The getters look up whichever tag is currently selected.
 * Only NotDefinedWavelengths raises change notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Brasazo.PortableGeometry;
using FiberizerWeb.ViewModels.Files;
using FiberizerApi.Shared.Models;

namespace FiberizerWeb.ViewModels.Dialogs
{
    public class GenerateReportPart : PropertyChangedBase
    {
        public Dictionary<string, string> DefaultValues { get; set; }
        public List<FileViewModel> Files { get; set; }
        public List<ReportTagViewModel> ReportTags { get; set; }
        public ReportTagViewModel SelectedReportTag { get; set; }
        /// <summary>
        /// Keyed by report tag Id, so each tag keeps its own settings list and changing
        /// SelectedReportTag switches lists without clearing the others.
        /// </summary>
        public Dictionary<Guid, List<ReportSettingViewModel>> ReportSettingsMap { get; set; }
        public Dictionary<Guid, ReportSettingViewModel> SelectedReportSettingMap { get; set; }
        public Rect? DistanceZoomArea { get; set; }
        public bool? EnablePassFail { get; set; }
        public string MarkersModeAndSettings { get; set; }

        private string _notDefinedWavelengths;
        public string NotDefinedWavelengths
        {
            get { return _notDefinedWavelengths; }
            set
            {
                // Skips the notification when the value is unchanged.
                if (_notDefinedWavelengths != value)
                {
                    _notDefinedWavelengths = value;
                    NotifyOfPropertyChange(() => NotDefinedWavelengths);
                }
            }
        }

        public Rect? BidirZoomArea { get; set; }
        public Double[] BidirVerticalOffsets { get; set; }

        public GenerateReportPart(List<FileViewModel> files, List<ReportTagViewModel> reportTags, Dictionary<string, string> defaultValues = null)
        {
            Files = files;
            // Disabled tags are dropped here, so both the selectable list and the default below
            // consider only enabled tags.
            ReportTags = reportTags.Where(rt => rt.IsEnabled).ToList();
            // Prefers the SorFileForResults tag, falls back to the first enabled tag, and is null
            // when none are enabled.
            SelectedReportTag = ReportTags.FirstOrDefault(rt => rt.ReportType == ApiReportType.SorFileForResults) ?? ReportTags.FirstOrDefault();

            ReportSettingsMap = new Dictionary<Guid, List<ReportSettingViewModel>>();
            SelectedReportSettingMap = new Dictionary<Guid, ReportSettingViewModel>();

            DefaultValues = defaultValues;
        }

        public List<ReportSettingViewModel> GetReportSettings()
        {
            // Returns null rather than an empty list when no tag is selected or nothing was stored
            // for it.
            if (SelectedReportTag == null || !ReportSettingsMap.ContainsKey(SelectedReportTag.Id))
            {
                return null;
            }

            return ReportSettingsMap[SelectedReportTag.Id];
        }

        public ReportSettingViewModel GetSelectedReportSetting()
        {
            if (SelectedReportTag == null || !SelectedReportSettingMap.ContainsKey(SelectedReportTag.Id))
            {
                return null;
            }

            return SelectedReportSettingMap[SelectedReportTag.Id];
        }
    }
}
