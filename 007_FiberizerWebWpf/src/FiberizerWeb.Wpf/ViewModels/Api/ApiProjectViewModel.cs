using System;
using System.Collections.Generic;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;

namespace FiberizerWeb.ViewModels.Api
{
    // A project of the project selector: the local project or a cloud one with its team.
    public class ApiProjectViewModel : PropertyChangedBase
    {
        private string _name;

        public Guid Id { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        public DateTime CreationDate { get; set; }

        public bool IsDefault { get; set; }

        public List<ApiProjectTeamMember> Team { get; set; }

        // The signed-in user as a member of the team.
        public ApiProjectTeamMember Me { get; set; }

        public bool IsOwner => Me != null && Me.Role == ApiUserRole.Owner;

        public bool IsLocalProject { get; set; }

        // The data folder of the local project.
        public string FileSystemPath { get; set; }

        public void NotifyTeam()
        {
            NotifyOfPropertyChange(() => Team);
        }
    }
}
