/*
 * Shows the fiber-type dialog on a blank ApiFiberType. If the user confirms, it saves the type
 * through the current data store, stores the returned object in the shared FiberTypes dictionary
 * and adds it to the collections panel.
 */
using Caliburn.Micro;
using FiberizerApi.Shared.Models;
using FiberizerWeb.Abstract;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Dialogs;
using System.Threading.Tasks;

namespace FiberizerWeb.Tasks
{
    public class AddProtoFiberTask
    {
        private readonly Prototypes _prototypes;
        private readonly IWindowManager _windowManager;
        private readonly IExceptionHandler _exceptionHandler;
        private readonly CollectionsPanelViewModel _collectionsPanel;
        private readonly DataStore _dataStore;

        public ApiFiberType NewProtoFiber { get; private set; }
        /// <summary>
        /// True only after a completed save, because NewProtoFiber is assigned after AddFiberType
        /// returns. Callers use this to detect cancellation or failure.
        /// </summary>
        public bool ProtoFiberWasCreated => NewProtoFiber != null;

        public AddProtoFiberTask(InfrastructureProvider infrastructureProvider, IWindowManager windowManager, IExceptionHandler exceptionHandler, CollectionsPanelViewModel collectionsPanel, DataStore dataStore)
        {
            _prototypes = infrastructureProvider.Infrastructure.Prototypes;
            _windowManager = windowManager;
            _exceptionHandler = exceptionHandler;
            _collectionsPanel = collectionsPanel;
            _dataStore = dataStore;
        }

        public async Task RunAsync()
        {
            var vm = new AddOrEditProtoFiberDialogViewModel
            {
                Model = new ApiFiberType()
            };
            await _windowManager.ShowDialogAsync(vm.Initialize());
            if (vm.IsOkPressed)
            {
                await _exceptionHandler.RunSafelySave(async () =>  {
                    // The object returned by the store is kept, not the edited model, and its Id
                    // becomes the dictionary key.
                    var result = await _dataStore.Current.AddFiberType(vm.BeforeSave().Model);
                    NewProtoFiber = _prototypes.FiberTypes[result.Id] = result;
                    _collectionsPanel.AddNewProtoFiber(NewProtoFiber,false);
                },false);
            }
        }
    }
}
