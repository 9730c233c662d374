/*
 * Runs the interactive flow that adds a cable or module prototype. It first makes sure
 * prerequisites exist: with no fiber types it runs the fiber-creation and fiber-list tasks, and
 * with no modules it creates a module instead of a cable. Otherwise a dialog chooses between an
 * optical cable and a module. Cable creation builds a CableType around one existing module and
 * shows it in the right-panel overlay. When the overlay confirms, the cable is saved through the
 * current data store and recorded in the shared Prototypes dictionaries, and the new prototype
 * goes into Result.
 */
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.RightPanel;
using System.Linq;
using System.Threading.Tasks;

namespace FiberizerWeb.Tasks
{
    public class AddProtoCableTask
    {
        private readonly Prototypes _prototypes;
        private readonly IWindowManager _windowManager;
        private readonly IExceptionHandler _exceptionHandler;
        private readonly RightPanelManagerViewModel _rightPanelManagerViewModel;
        private readonly DataStore _dataStore;

        /// <summary>
        /// Set either by the module branch, where it may be null if module creation did not finish,
        /// or by the cable branch after a successful save.
        /// </summary>
        public ProtoCable Result { get; private set; }

        public AddProtoCableTask(InfrastructureProvider infrastructureProvider, IWindowManager windowManager, IExceptionHandler exceptionHandler, RightPanelManagerViewModel rightPanelManagerViewModel, DataStore dataStore)
        {
            _prototypes = infrastructureProvider.Infrastructure.Prototypes;
            _windowManager = windowManager;
            _exceptionHandler = exceptionHandler;
            _rightPanelManagerViewModel = rightPanelManagerViewModel;
            _dataStore = dataStore;
        }

        public async Task RunAsync()
        {
            // Modules are seeded from the first fiber type, which throws on an empty set, so a
            // fiber type must exist before anything else.
            if (!_prototypes.FiberTypes.Any())
            {
                var task = IoC.Get<AddProtoFiberTask>();
                await task.RunAsync();
                // A cancelled dialog or a failed save leaves no fiber type, so the whole flow
                // stops.
                if (!task.ProtoFiberWasCreated)
                    return;

                await IoC.Get<EditProtoFiberListTask>().RunAsync();
            }

            // With no modules the cable branch could not seed a cable, so a module is created
            // instead and the choice dialog is skipped.
            if (!_prototypes.ProtoModules.Any())
            {
                await AddProtoModuleAsync();
                return;
            }

            var vm = new AddProtoCableDialogViewModel();
            await _windowManager.ShowDialogAsync(vm);
            if (!vm.IsOkPressed)
                return;

            if (vm.IsOpticalCable)
                await AddProtoCableAsync();
            else
                await AddProtoModuleAsync();
        }

        private async Task AddProtoModuleAsync()
        {
            var task = IoC.Get<AddProtoModuleTask>();
            await task.RunAsync();
            Result = task.NewProtoModule;
        }

        private async Task AddProtoCableAsync()
        {
            // Seeds the cable with the alphabetically first module. The guard above ensures at
            // least one exists, so First cannot throw here.
            var protoModule = _prototypes.ProtoModules.Values.OrderBy(protoCable => protoCable.Name).First();
            var cableType = new CableType
            {
                ProtoCable = new ProtoCable
                {
                    Id = System.Guid.NewGuid(),
                    IsCable = true,
                }.Child(protoModule)
            }.Initialize(_prototypes.ModuleTypes);
            var vm = new AddProtoCableViewModel().Initialize(cableType);
            if (await _rightPanelManagerViewModel.ShowOverlapRightPanel(vm, true))
            {
                // The dictionaries are updated only after AddProtoCable completes, so a save that
                // throws leaves the local prototypes unchanged.
                await _exceptionHandler.RunSafelySave(async () =>
                {
                    var newCableType = vm.PrepareResult().Model;
                    await _dataStore.Current.AddProtoCable(newCableType.ProtoCable);
                    _prototypes.CableTypes[newCableType.Id] = newCableType;
                    // Both dictionaries are keyed by the same Id, so the cable type and its
                    // prototype can be looked up together.
                    Result = _prototypes.ProtoCables[newCableType.Id] = newCableType.ProtoCable;
                },false);
            }
        }
    }
}
