/*
 * Groups the OTDR settings page into an analyze-thresholds editor and a pass/fail editor. Both are
 * built over the same UserCloudSettings, so edits from either land in the shared settings.
 */
using FiberizerWeb.Infrastructure;
using Languages;


namespace FiberizerWeb.Shared.ViewModels.Settings
{
    public class OtdrSettingsViewModel : SettingsPartViewModel
    {
        public OtdrSettingsViewModel(UserCloudSettings userSettings) : base(Strings.IDS_OTDR)
        {
            AnalyzeSettings = new AnalyzeThresholdsSettingsViewModel(userSettings);
            PassFailSettings = new PassFailOtdrThresholdsSettingsViewModel(userSettings);
        }

        public AnalyzeThresholdsSettingsViewModel AnalyzeSettings { get; set; }
        public PassFailOtdrThresholdsSettingsViewModel PassFailSettings { get; set; }
    }
}
