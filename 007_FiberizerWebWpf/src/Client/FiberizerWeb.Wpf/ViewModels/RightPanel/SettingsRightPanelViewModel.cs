/*
 * Right-panel view model wrapping a settings view model, calling its Update once at construction.
 */
using FiberizerWeb.Shared.ViewModels.Settings;

namespace FiberizerWeb.ViewModels.RightPanel
{
	public class SettingsRightPanelViewModel : OverlapRightPanelViewModel
	{
		public SettingsViewModel Settings { get; }

		public SettingsRightPanelViewModel (SettingsViewModel settings)
		{
			Settings = settings;

			Settings.Update();
		}
	}
}
