using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerWeb.Abstract;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ViewModels.Api;

namespace FiberizerWeb.ViewModels
{
    // Loads the local project: on the first load the user's settings and the local project of the project selector,
    // then the project's tree.
    public class LocalOperations
    {
        private readonly DataStore _dataStore;
        private readonly CollectionsPanelViewModel _collectionsPanel;
        private readonly ProjectToolbarViewModel _projectToolbar;

        public LocalOperations(InfrastructureProvider infrastructureProvider, DataStore dataStore, IExceptionHandler exceptionHandler,
            CollectionsPanelViewModel collectionsPanel, ProjectToolbarViewModel projectToolbar)
        {
            _dataStore = dataStore;
            _collectionsPanel = collectionsPanel;
            _projectToolbar = projectToolbar;
        }

        public async Task ProjectLoad()
        {
            _dataStore.Current = _dataStore.Local;
            if (_projectToolbar.LocalProject == null)
            {
                IoC.Get<UserCloudSettings>().Init(await _dataStore.Local.GetUserSettings());
                var localProject = ToViewModel((await _dataStore.Local.GetProjects()).Single());
                _dataStore.Local.SetMeProperty(localProject);
                localProject.Name = Languages.Strings.IDS_Local;
                localProject.IsLocalProject = true;
                localProject.FileSystemPath = ConfigurationManager.AppSettings["DataDirectory"];
                _projectToolbar.LocalProject = localProject;
                _projectToolbar.SelectedProject = localProject;
            }

            await _collectionsPanel.LoadProject(_projectToolbar.LocalProject.Id);
            _collectionsPanel.SetRootsFromModelProvider();
        }

        private static ApiProjectViewModel ToViewModel(ApiProject project)
        {
            return new ApiProjectViewModel
            {
                Id = project.Id,
                Name = project.Name,
                CreationDate = project.CreationDate,
                IsDefault = project.IsDefault,
                Team = project.Team
            };
        }
    }

    // Loads the selected cloud project: the user's cloud settings and the project's tree.
    public class CloudOperations
    {
        private readonly DataStore _dataStore;
        private readonly CollectionsPanelViewModel _collectionsPanel;

        public CloudOperations(InfrastructureProvider infrastructureProvider, DataStore dataStore, IExceptionHandler exceptionHandler,
            CollectionsPanelViewModel collectionsPanel)
        {
            _dataStore = dataStore;
            _collectionsPanel = collectionsPanel;
        }

        public async Task ProjectLoad()
        {
            _dataStore.Current = _dataStore.Cloud;
            IoC.Get<UserCloudSettings>().Init(await _dataStore.Cloud.GetUserSettings());
            await _collectionsPanel.LoadProject(IoC.Get<ProjectToolbarViewModel>().SelectedProject.Id);
            _collectionsPanel.SetRootsFromModelProvider();
        }
    }
}
