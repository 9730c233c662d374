using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Infrastructure;

namespace FiberizerWeb.ViewModels
{
    // Loads the local project through the shell: on the first load the user's settings and the local project of the
    // project selector, then the project's tree; the first load ends by selecting the startup collection.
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
            var shell = IoC.Get<ShellViewModel>();
            _dataStore.Current = _dataStore.Local;
            var onStart = _projectToolbar.LocalProject == null;
            if (onStart)
            {
                await shell.RefreshDataStoreAfterLoadingProject();
            }

            await shell.LoadProject(_projectToolbar);
            if (onStart)
            {
                await _collectionsPanel.SelectStartupCollection(true);
            }
        }
    }

    // Loads the selected cloud project through the shell: the user's cloud settings and the project's tree.
    public class CloudOperations
    {
        private readonly DataStore _dataStore;

        public CloudOperations(InfrastructureProvider infrastructureProvider, DataStore dataStore, IExceptionHandler exceptionHandler,
            CollectionsPanelViewModel collectionsPanel)
        {
            _dataStore = dataStore;
        }

        public async Task ProjectLoad()
        {
            IoC.Get<UserCloudSettings>().Init(await _dataStore.Cloud.GetUserSettings());
            await IoC.Get<ShellViewModel>().LoadProject(IoC.Get<ProjectToolbarViewModel>());
        }
    }
}
