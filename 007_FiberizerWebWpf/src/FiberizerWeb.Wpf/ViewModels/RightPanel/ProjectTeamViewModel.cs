/*
 * Settings section showing the team of one project, placed as an overlay on the settings view.
 * BackToProjects removes that overlay to return to the project list. Inviting a user and removing
 * a team member are passed on to the shell view model together with this view's project.
 */
#region using

using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using FiberizerWeb.Shared.ViewModels.Settings;
using FiberizerApi.Shared.Models;
using FiberizerWeb.ViewModels.Api;

#endregion

namespace FiberizerWeb.ViewModels.RightPanel
{
    public class ProjectTeamViewModel : SettingsPartViewModel
    {
        private readonly SettingsViewModel _settingsVm;
        public ApiProjectViewModel ApiProject { get; set; }

        public ProjectTeamViewModel(SettingsViewModel settingsVm, ApiProjectViewModel apiProject)
            : base(string.Empty)
        {
            _settingsVm = settingsVm;
            ApiProject = apiProject;
        }

        public void BackToProjects()
        {
            // Returns to the view that was shown before this overlay was set.
            _settingsVm.ResetOverlap();
        }


        public async Task InviteUser()
        {
            var shell = IoC.Get<ShellViewModel>();
            await shell.InviteUser(ApiProject);
        }


        public async Task LeaveUser(ApiProjectTeamMember member)
        {
            var shell = IoC.Get<ShellViewModel>();
            await shell.LeaveUser(ApiProject, member);
        }
    }
}
