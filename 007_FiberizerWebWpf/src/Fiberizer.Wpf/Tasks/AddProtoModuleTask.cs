/*
 * Creates a module prototype. It seeds a ModuleType with one child fiber of the alphabetically
 * first fiber type and lets the user edit it in the right-panel overlay. On confirmation it saves
 * the module through the current data store and records it in both ModuleTypes and ProtoModules.
 * NewProtoModule is set only when that save completes.
 */
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.RightPanel;
using InventoryProj.Common.PCL.Utils;
using System.Linq;
using System.Threading.Tasks;

namespace FiberizerWeb.Tasks
{
    public class AddProtoModuleTask
    {
        private readonly Prototypes _prototypes;
        private readonly DataStore _dataStore;
        private readonly IExceptionHandler _exceptionHandler;
        private readonly RightPanelManagerViewModel _rightPanelManagerViewModel;

        public ProtoCable NewProtoModule { get; private set; }
        public bool ProtoModuleWasCreated => NewProtoModule != null;

        public AddProtoModuleTask(InfrastructureProvider infrastructureProvider, DataStore datatStore, IExceptionHandler exceptionHandler, RightPanelManagerViewModel rightPanelManagerViewModel)
        {
            _prototypes = infrastructureProvider.Infrastructure.Prototypes;
            _dataStore = datatStore;
            _exceptionHandler = exceptionHandler;
            _rightPanelManagerViewModel = rightPanelManagerViewModel;
        }

        public async Task RunAsync()
        {
            // The view model is disposed only after the save has finished, because the save reads
            // its result.
            using (var vm = IoC.Get<AddProtoModuleViewModel>())
            {
                // Throws when FiberTypes is empty. Callers such as AddProtoCableTask make sure a
                // fiber type exists first.
                var fiberType = _prototypes.FiberTypes.Values.OrderBy(x => x.Name).First();
                var moduleType = new ModuleType
                {
                    ProtoModule = new ProtoCable
                    {
                        Id = System.Guid.NewGuid(),
                    }.Child(fiberType, PortableColorExtensions.AllColors[1])
                }.Initialize(_prototypes.FiberTypes);
                vm.Initialize(moduleType);
                if (await _rightPanelManagerViewModel.ShowOverlapRightPanel(vm, true))
                {
                    await _exceptionHandler.RunSafelySave(async () =>
                    {
                        var newModuleType = vm.PrepareResult().Model;
                        await _dataStore.Current.AddProtoCable(newModuleType.ProtoModule);
                        _prototypes.ModuleTypes[newModuleType.Id] = newModuleType;
                        // ModuleTypes and ProtoModules share the module Id as key.
                        // ProtoModuleWasCreated becomes true only at this point.
                        NewProtoModule = _prototypes.ProtoModules[newModuleType.Id] = newModuleType.ProtoModule;
                    }, false);
                }
            }
        }
    }
}
