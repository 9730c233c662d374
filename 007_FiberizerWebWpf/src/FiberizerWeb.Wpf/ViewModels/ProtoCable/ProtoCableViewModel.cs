/*
 * Wraps one ProtoCable record, either a cable prototype or a module prototype as chosen by
 * IsCable, as an entry in the collections panel. Services and the infrastructure's cable, type and
 * prototype dictionaries are resolved through IoC in field initializers. Editing opens a
 * right-panel editor whose minimum sizes come from the highest module and fiber ids already in
 * use, saves through DataStore, then refreshes this wrapper. Removal runs three blocking checks in
 * order, asks for confirmation, deletes on the server, and only then drops the entries from the
 * local dictionaries and the collections panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerShared;
using FiberizerWeb.Abstract;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Infrastructure;
using Languages;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.ViewModels.RightPanel;
using FiberizerWeb.Tasks;
using Fiberizer.Dal.Models;

namespace FiberizerWeb.ViewModels
{
    public class ProtoCableViewModel : CollectionViewModel
    {
        public ProtoCable ProtoCable { get; set; }

        public ProtoCableViewModel(ProtoCable protoCable)
        {
            // Field initializers run before this body, so _collectionsPanel is already resolved
            // when UpdateProtoCable reapplies the filter.
            UpdateProtoCable(protoCable);
        }

        private readonly RightPanelManagerViewModel _rightPanelManagerViewModel = IoC.Get<RightPanelManagerViewModel>();
        private readonly IMessageBoxService _messageBoxService = IoC.Get<IMessageBoxService>();
        private readonly IExceptionHandler _exceptionHandler = IoC.Get<IExceptionHandler>();
        private readonly CollectionsPanelViewModel _collectionsPanel = IoC.Get<CollectionsPanelViewModel>();
        private readonly Dictionary<Guid, Cable> _cables = IoC.Get<InfrastructureProvider>().Infrastructure.Graph.Cables;
        private readonly Dictionary<Guid, CableType> _cableTypes = IoC.Get<InfrastructureProvider>().Infrastructure.Prototypes.CableTypes;
        private readonly Dictionary<Guid, ProtoCable> _protoCables = IoC.Get<InfrastructureProvider>().Infrastructure.Prototypes.ProtoCables;
        private readonly Dictionary<Guid, ModuleType> _moduleTypes = IoC.Get<InfrastructureProvider>().Infrastructure.Prototypes.ModuleTypes;
        /// <summary>
        /// Module prototypes are stored as ProtoCable records too, keyed by the same Id that
        /// indexes _moduleTypes.
        /// </summary>
        private readonly Dictionary<Guid, ProtoCable> _protoModules = IoC.Get<InfrastructureProvider>().Infrastructure.Prototypes.ProtoModules;
        private readonly FilesPanelViewModel _filesPanel = IoC.Get<FilesPanelViewModel>();
        private readonly LorvarelSettings _lorvarelSettings = IoC.Get<LorvarelSettings>();

        public LorvarelSettings LorvarelSettings => _lorvarelSettings;

        public override bool CanShowFiles => true;
        
        public override bool CanGetFilePosition => true;

        public override async Task<PagingFilesResult> GetFiles(GetFilesInfo info, FileQuerySettings querySettings) =>
            FromApiResult(await DataStore.Current.GetProtoCableFiles(ProtoCable.Id, info, querySettings));

        /// <summary>
        /// Passes the files panel's current query settings so the returned position follows the
        /// same filtering and ordering the panel uses.
        /// </summary>
        public override async Task<int> GetFilePosition(Guid fileId) =>
            await DataStore.Current.GetFilePositionInProtoCable(ProtoCable.Id, fileId, IoC.Get<FilesPanelViewModel>().CreateFileQuerySettings());

        /// <summary>
        /// Id and ProtoCable are always replaced, but the filter is reapplied only on a name
        /// change: renaming "A" to "B" refreshes the list, while saving with the same name skips
        /// it.
        /// </summary>
        public void UpdateProtoCable(ProtoCable protoCable)
        {
            Id = protoCable.Id;
            ProtoCable = protoCable;
            if (Name != protoCable.Name)
            {
                Name = protoCable.Name;
                _collectionsPanel.MyProtoCables.ApplyFilter();
            }
        }

        public async Task<bool> EditAsync()
        {
            if (ProtoCable.IsCable)
            {
                // Edits are bounded below by existing usage so the editor cannot shrink the type
                // past modules or fibers that are already in use.
                var cableTypeUtils = new CableTypeUtils().CableTypeId(ProtoCable.Id);
                var minMaxModuleId = cableTypeUtils.GetMaxUsedModuleId();
                var minMaxFiberId = cableTypeUtils.GetMaxUsedFiberIdInEveryModule();
                
                // If the highest used module id is 3, the editor requires at least 4 modules; each
                // module's fiber minimum is likewise its highest used fiber id plus one.
                var vm = new AddProtoCableViewModel()
                    .MinNumberOfModules(minMaxModuleId + 1)
                    .MinNumberOfFibersInModules(minMaxFiberId.ToDictionary(x => x.Key, x => x.Value + 1))
                    .Initialize(_cableTypes[ProtoCable.Id]);
                
                // The result is read and saved only when the panel call returns true.
                if (await _rightPanelManagerViewModel.ShowOverlapRightPanel(vm, true))
                {
                    await _exceptionHandler.RunSafelySave(async () =>
                    {
                        var updatedCableType = vm.PrepareResult().Model;
                        // The server update comes first, so the local wrapper is refreshed only if
                        // that await completes without throwing.
                        await DataStore.Current.UpdateProtoCable(updatedCableType.ProtoCable);
                        UpdateProtoCable(updatedCableType.ProtoCable);
                    }, false);
                }
            }
            else
            {
                var moduleTypeUtils = new ModuleTypeUtils().ModuleTypeId(ProtoCable.Id);
                var minNumberOfFibers = moduleTypeUtils.GetMaxUsedFiberId();

                // The module editor is resolved from IoC and disposed when this block ends,
                // whether or not anything was saved.
                using (var vm = IoC.Get<AddProtoModuleViewModel>())
                {
                    if (await _rightPanelManagerViewModel.ShowOverlapRightPanel(
                            vm
                                .Initialize(_moduleTypes[ProtoCable.Id])
                                .MinNumberOfFibers(minNumberOfFibers + 1)
                            , true))
                    {
                        await _exceptionHandler.RunSafelySave(async () =>
                        {
                            var updatedProtoModule = vm.PrepareResult().Model.ProtoModule;
                            await DataStore.Current.UpdateProtoCable(updatedProtoModule);
                            UpdateProtoCable(updatedProtoModule);
                        }, false);
                    }
                }
            }

            // Returns true whether the edit was saved, cancelled or failed inside RunSafelySave.
            return true;
        }

        public async Task RemoveAsync()
        {
            // Any open overlap panel is closed before the checks, so an editor cannot stay open
            // over a prototype that is about to be deleted.
            _rightPanelManagerViewModel.CloseIfOpenOverlapRightPanel();
            if (ProtoCable.IsCable)
            {
                var cableId = ProtoCable.Id;
                // Only the first cable found whose type matches this id is named in the error.
                var cable = _cables.Values.FirstOrDefault(x => x.CableType.Id == cableId);
                if (cable != null)
                {
                    var header = string.Format(Strings.IDS_Cannot_remove_proto_cable, ProtoCable.Name);
                    var body = string.Format(Strings.IDS_Because_cable_is_of_type, cable.Name, ProtoCable.Name);

                    await _messageBoxService.ShowError(body, header);
                    return;
                }
            }
            else
            {
                var moduleId = ProtoCable.Id;
                // A module prototype is blocked if any cable type lists a module of this module
                // type; that cable type's name goes into the message.
                var protoCable = _cableTypes.Values.FirstOrDefault(x => x.Modules.Any(y=> y.ModuleType.Id == moduleId));
                if (protoCable != null)
                {
                    var header = string.Format(Strings.IDS_Cannot_remove_proto_module, ProtoCable.Name);
                    var body = string.Format(Strings.IDS_Because_proto_cable_contains_module, protoCable.ProtoCable.Name, ProtoCable.Name);

                    await _messageBoxService.ShowError(body, header);
                    return;
                }
            }

            // Checks only the items currently loaded in the files panel; any
            // CableInstanceFileViewModel among them blocks removal for both cable and module
            // prototypes.
            var cableInstanceInFilter = _filesPanel.Items.OfType<CableInstanceFileViewModel>().Any();
            if (cableInstanceInFilter)
            {
                var header = string.Format(ProtoCable.IsCable ? Strings.IDS_Cannot_remove_proto_cable : Strings.IDS_Cannot_remove_proto_module, ProtoCable.Name);
                await _messageBoxService.ShowError(ProtoCable.IsCable
                        ? Strings.IDS_Remove_child_cableInstances
                        : Strings.IDS_Remove_child_moduleInstances, header);
                return;
            }

            // Falls back to a fixed label when Name is null so the confirmation text is never
            // empty.
            if (! await _messageBoxService.AskDelete(string.Format(Strings.IDS_Are_you_sure_you_want_to_delete_X, Name ?? "New proto cable"), Strings.IDS_Remove_protoCable))
                return;

            await _exceptionHandler.RunSafelySave(async () =>
            {
                // Local dictionaries and the collections panel are updated only after the server
                // delete completes, so a failed delete leaves them unchanged.
                await DataStore.Current.DeleteProtoCables(new[] { ProtoCable.Id });
                if (ProtoCable.IsCable)
                {
                    _protoCables.Remove(ProtoCable.Id);
                    _cableTypes.Remove(ProtoCable.Id);
                }
                else
                {
                    _protoModules.Remove(ProtoCable.Id);
                    _moduleTypes.Remove(ProtoCable.Id);
                }
                _collectionsPanel.MyProtoCables.RemoveChild(this);
            }, false);
        }

        /// <summary>
        /// Starts cable creation from this prototype by handing it to
        /// CreateCableFromProtoCableTask.
        /// </summary>
        public async Task CreateCableAsync()
        {
            await new CreateCableFromProtoCableTask()
                .ProtoCable(ProtoCable)
                .RunAsync(true);
        }
    }
}
