/*
 * Builds the three editors for analyze thresholds: default, default tight and custom. Each is
 * bound to a different AnalyzeThresholds property of the same UserCloudSettings instance and given
 * a localized label.
 */
using FiberizerWeb.Infrastructure;
using Languages;
using Caliburn.Micro;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    public class AnalyzeThresholdsSettingsViewModel : PropertyChangedBase
    {

        public AnalyzeThresholdsViewModel[] Thresholds { get; set; }

        public AnalyzeThresholdsSettingsViewModel(UserCloudSettings userSettings)
        {
            // Only the property name is passed, via nameof. The child resolves it by reflection
            // later, so it must match a public property on both UserCloudSettings and
            // UserSettingsData.
            Thresholds = new[]
            {
                new AnalyzeThresholdsViewModel(userSettings, nameof(userSettings.DefaultAnalyzeThresholds), Strings.IDS_ThresholdMode_Default),
                new AnalyzeThresholdsViewModel(userSettings, nameof(userSettings.DefaultTightAnalyzeThresholds), Strings.IDS_ThresholdMode_DefaultTight),
                new AnalyzeThresholdsViewModel(userSettings, nameof(userSettings.CustomAnalyzeThresholds), Strings.IDS_ThresholdMode_Custom),
            };

        }
    }
}
