/*
 * A settings page titled from the localized About string. It creates its own about view model and
 * forwards a write-only contact address into it.
 */
using Fiberizer.Common;
using Languages;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    public class FiberizerAboutSettingsViewModel : SettingsPartViewModel
    {
        public FiberizerAboutSettingsViewModel()
            : base(Strings.IDS_About)
        {
            AboutViewModel = new FiberizerAboutViewModel();
        }

        public string ContactUsUrl
        {
            set { AboutViewModel.ContactUsUrl = value; }
        }

        public FiberizerAboutViewModel AboutViewModel { get; private set; }
    }
}
