/*
 * Settings panel section for projects, titled with the projects string. Adding, deleting and
 * resetting a project are passed on to the shell view model. ShowTeamProject creates a team view
 * for one project and shows it as an overlay on the owning settings view.
 */
#region using

using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerWeb.Shared.ViewModels.Settings;
using Languages;
using FiberizerWeb.ViewModels.Api;

#endregion

namespace FiberizerWeb.ViewModels.RightPanel
{
    public class ProjectSettingsViewModel : SettingsPartViewModel
    {
        private readonly SettingsViewModel _settingsVm;
        /// <summary>
        /// Resolved from the IoC container on every access rather than stored.
        /// </summary>
        private static ShellViewModel ShellViewModel => IoC.Get<ShellViewModel>();

        public ProjectToolbarViewModel ProjectToolBarVm { get; private set; }

        public ProjectSettingsViewModel(SettingsViewModel settingsVm)
            : base(Strings.IDS_Projects)
        {
            _settingsVm = settingsVm;
            ProjectToolBarVm = IoC.Get<ProjectToolbarViewModel>();
        }

        
        public async Task AddProject()
        {
            await ShellViewModel.AddProject();
        }


        public async Task DeleteProject(ApiProjectViewModel projectViewModel)
        {
            await ShellViewModel.DeleteProject(projectViewModel);
        }

        public void ShowTeamProject(ApiProjectViewModel apiProject)
        {
            // The team view gets the same settings view so that it can remove its own overlay
            // later.
            var projectTeamVm = new ProjectTeamViewModel(_settingsVm, apiProject);
            _settingsVm.SetOverlap(projectTeamVm);
        }

        public async Task ResetProject(ApiProjectViewModel projectVm)
        {
            await ShellViewModel.ResetProject(projectVm);
        }
    }
}
