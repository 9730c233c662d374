/*
 * Turns a prototype cable either into a cable instance file or into a new cable that links two
 * locations of the user's network. The caller sets the prototype with ProtoCable and then awaits
 * RunAsync, which either asks the user to choose a path or goes straight to instance creation.
 * Each path shows an overlay right panel and stops when it returns false. Results are saved inside
 * the exception handler's RunSafelySave wrapper. Every service is resolved from the IoC container
 * when the task object is built.
 */
using Caliburn.Micro;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.ViewModels;
using FiberizerWeb.Abstract;
using FiberizerWeb.ViewModels.Dialogs;
using System;
using System.Linq;
using System.Threading.Tasks;
using FiberizerWeb.ViewModels.RightPanel;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.LorvarelService;
using System.Reactive.Linq;

namespace FiberizerWeb.Tasks
{
    public class CreateCableFromProtoCableTask
    {
        private readonly DataStore _dataStore = IoC.Get<DataStore>();
        private readonly RightPanelManagerViewModel _rightPanelManagerViewModel = IoC.Get<RightPanelManagerViewModel>();
        private readonly IExceptionHandler _exceptionHandler = IoC.Get<IExceptionHandler>();
        private readonly IWindowManager _windowManager = IoC.Get<IWindowManager>();
        private readonly CollectionsPanelViewModel _collectionsPanel = IoC.Get<CollectionsPanelViewModel>();
        private readonly FilesPanelViewModel _filesPanel = IoC.Get<FilesPanelViewModel>();
        private readonly System.Collections.Generic.Dictionary<System.Guid, CableType> _cableTypes = IoC.Get<InfrastructureProvider>().Infrastructure.Prototypes.CableTypes;
        private readonly StrongCollectionViewModel<LocationViewModel> _myNetwork = IoC.Get<CollectionsPanelViewModel>().MyNetwork;
        private readonly Graph _graph = IoC.Get<InfrastructureProvider>().Infrastructure.Graph;
        /// <summary>
        /// Must be set through ProtoCable before RunAsync is called, because RunAsync reads it at
        /// once.
        /// </summary>
        private ProtoCable _protoCable = null!;

        /// <summary>
        /// Returns the same task object so that the setter can be chained straight into RunAsync.
        /// </summary>
        public CreateCableFromProtoCableTask ProtoCable(ProtoCable protoCable)
        {
            this._protoCable = protoCable;
            return this;
        }

        public async Task RunAsync(bool canCreateCableInMyNetwork = true)
        {
            // The choice dialog appears only when all three conditions hold. For example, if
            // MyNetwork has no LocationViewModel children, an instance is created without asking.
            if (!(_protoCable.IsCable && _myNetwork.Children.OfType<LocationViewModel>().Any() && canCreateCableInMyNetwork))
            {
                await CreateCableInstanceAsync();
                return;
            }

            var vm = new CreateCableChoiceDialogViewModel();
            await _windowManager.ShowDialogAsync(vm);
            // Cancelling the choice dialog ends the task, and nothing is created.
            if (!vm.IsOkPressed)
                return;

            await (vm.CreateInstance ? CreateCableInstanceAsync() : AddCableIntoMyNetworkAsync());
        }

        private async Task AddCableIntoMyNetworkAsync()
        {
            var dict = new System.Collections.Generic.Dictionary<Guid, CableType>(1);
            // A single-entry dictionary limits the add-cable panel to this prototype's type. The
            // indexer throws if the prototype id is missing from the cable type catalogue.
            dict.Add(_protoCable.Id, _cableTypes[_protoCable.Id]);
            var vm = new AddCableViewModel(dict, _myNetwork.Children.OfType<LocationViewModel>().ToList());
            if (!await _rightPanelManagerViewModel.ShowOverlapRightPanel(vm))
                return;

            // The cable is created in the graph before anything is saved, and ApplyChanges copies
            // the panel's settings onto it.
            var newCable = this._graph.CreateCable(vm.SelectedCableType);
            vm.ApplyChanges(newCable);

            // Takes both ends, A and B, and assumes each has a selected location once the panel
            // confirms. If both ends name the same location, it appears twice.
            var changedLocations = new[] { vm.A, vm.B }.Select(x => x.SelectedLocation!).ToArray();
            await this._exceptionHandler.RunSafelySave(async () =>
            {
                await this._dataStore.Current.AddCable(newCable);
                await this._dataStore.Current.UpdateLocation(changedLocations.Select(x => x.Location).ToArray());

                // Each end location gets its own CableViewModel, but only after both store calls
                // have finished.
                foreach (var location in changedLocations)
                    location.CablesViewModel.Add(new CableViewModel(newCable, location));
            }, false);
        }

        private async Task CreateCableInstanceAsync()
        {
            // The panel is initialised before it is shown. The serial number is prefilled with the
            // prototype's Make, and the event loss threshold defaults to 0.02.
            var vm = await new AddCableInstanceViewModel
            {
                ProtoCable = _protoCable,
                CanOk = false, //неактивен, пока не будет указан serialnumber.
                CableInstanceParameters = new CableInstanceParameters
                {
                    CreationParameters = new CreationParameters { SerialNumber = _protoCable.Make, EventLossThreshold = 0.02 }
                },
                ReportTags = _collectionsPanel.MyReports.Childs.OrderBy(x => x.Name).ToList(),
                SelectedReportTag = _collectionsPanel.MyReports.Childs.FirstOrDefault() /*предвыбор 1го, если есть, иначе null*/
            }
            .InitializeAsync();

            if (!await _rightPanelManagerViewModel.ShowOverlapRightPanel(vm))
                return;

            await this._exceptionHandler.RunSafelySave(async () =>
            {
                // The file id returned here is the one that is then selected in the files panel.
                var cableInstanceFileId = await this._dataStore.Current.GenerateCableInstance(this._protoCable.Id, vm.Name, vm.PrepareResult().CableInstanceParameters);

                //"кабель-инстанс" существует, подтверждаем обновление панели файлов.
                if (_collectionsPanel.SelectedCollection != null)
                {
                    await this._filesPanel.SelectFileAsync(_collectionsPanel.SelectedCollection!, cableInstanceFileId);
                    // SingleOrDefault yields null when the new file is not among the items, and
                    // throws if the id occurs more than once.
                    _filesPanel.SelectedFile = _filesPanel.Items.SingleOrDefault(fileVm => fileVm.Id == cableInstanceFileId);
                }
            }, false);

            //Отменяем отметки с "ранее добавленных файлов", поскольку место дислокации пользователя могла измениться.
            _filesPanel.ClearCheckedItems();
        }
    }
}
