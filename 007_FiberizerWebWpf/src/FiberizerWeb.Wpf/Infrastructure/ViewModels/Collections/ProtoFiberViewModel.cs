/*
 * Tree node for one fiber prototype, edited through a right-side overlay panel and removed only
 * after a usage check. Editing updates the server, then this node's Id, Name and ProtoFiber.
 * Removal deletes the prototype on the server, drops it from the FiberTypes dictionary taken from
 * the infrastructure provider, and removes this node from MyFiberTypes.
 */
namespace FiberizerWeb.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Caliburn.Micro;

    using FiberizerApi.Shared.Models;

    using FiberizerWeb.Abstract;
    using FiberizerWeb.FiberizerWebDataOperationsService;
    using FiberizerWeb.ViewModels.RightPanel;

    using Fiberizer.Common;

    public class ProtoFiberViewModel : CollectionViewModel
    {
        public ApiFiberType ProtoFiber { get; set; }


        private readonly RightPanelManagerViewModel _rightPanelManagerViewModel = IoC.Get<RightPanelManagerViewModel>();

        private readonly IExceptionHandler _exceptionHandler = IoC.Get<IExceptionHandler>();

        private readonly CollectionsPanelViewModel _collectionsPanel = IoC.Get<CollectionsPanelViewModel>();

        private readonly IMessageBoxService _messageBoxService = IoC.Get<IMessageBoxService>();

        /// <summary>
        /// Keyed by fiber type Id; RemoveAsync drops the deleted entry from it.
        /// </summary>
        private readonly Dictionary<Guid, ApiFiberType> _protoFibers =
            IoC.Get<InfrastructureProvider>().Infrastructure.Prototypes.FiberTypes;


        public ProtoFiberViewModel(ApiFiberType protoFiber)
        {
            UpdateProtoFiber(protoFiber);
        }


        /// <summary>
        /// Id and Name are mirrored from the API object, so the tree shows and addresses the
        /// current prototype.
        /// </summary>
        public void UpdateProtoFiber(ApiFiberType protoFiber)
        {
            Id = protoFiber.Id;
            ProtoFiber = protoFiber;
            Name = protoFiber.Name;
        }

        public async Task<bool> EditAsync()
        {
            AddProtoFiberViewModel vm = new AddProtoFiberViewModel(ProtoFiber, true);
            
            // A dismissed panel also returns true, with nothing saved; every path that completes
            // returns true.
            if (!await _rightPanelManagerViewModel.ShowOverlapRightPanel(vm, true))
            {
                return true;
            }

            await _exceptionHandler.RunSafelySave(
                async () =>
                    {
                        var editedProtoFiber = vm.GetProtoFiber();

                        // The Id is copied from the current prototype, so the update addresses the
                        // existing fiber type.
                        editedProtoFiber.Id = ProtoFiber.Id;

                        await DataStore.Current.UpdateFiberType(editedProtoFiber);

                        // The node is refreshed only after the server update returns.
                        UpdateProtoFiber(editedProtoFiber);
                    });

            return true;
        }
        
        public async Task RemoveAsync()
        {
            // A non-empty file name means a cable instance still uses this fiber type; that name
            // is shown in the error and removal stops.
            var anyCable = await DataStore.Current.GetFirstCableInstanceFileNameHavingProtoFiberId(ProtoFiber.Id);
            if (!string.IsNullOrEmpty(anyCable))
            {
                var title = string.Format(Languages.Strings.IDS_Cannot_remove_proto_fiber, ProtoFiber.Name);
                var message = string.Format(Languages.Strings.IDS_Because_cableInstance_contains_protoFiber, anyCable, ProtoFiber.Name);
                await _messageBoxService.ShowError(message, title);
                return;
            }

            if (await _messageBoxService.AskDelete(string.Format(Languages.Strings.IDS_Are_you_sure_you_want_to_delete_X, ProtoFiber.Name),
                Languages.Strings.IDS_Remove_protoFiber) != true)
            {
                return;
            }

            await _exceptionHandler.RunSafelySave(async () =>
                    {
                        await DataStore.Current.DeleteFiberTypes(new List<Guid> {ProtoFiber.Id});

                        // The local entry is removed only after the server deletion returns.
                        _protoFibers.Remove(ProtoFiber.Id);
                    });

            // RemoveChild also re-applies the list filter, so the node disappears from the tree.
            _collectionsPanel.MyFiberTypes.RemoveChild(this);
        }

        public bool CanRemoveAsync => true;
    }
}
