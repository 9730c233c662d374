/*
 * Wraps one Cable for a location's cable list, exposing its name, its type from the
 * infrastructure's prototype cable types, and its files. EditAsync shows an AddCableViewModel in
 * the overlapping right panel. On confirmation it writes the changes into the cable, prunes stale
 * location views, adds the cable to vm.B.SelectedLocation, runs the obsolete-route task and saves
 * the cable. RemoveAsync asks for confirmation, detaches the cable from its location, runs the
 * same task, then saves each affected location and deletes the cable.
 */
using Fiberizer.Common;
using Fiberizer.Dal.Models;
using Languages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FiberizerWeb.Abstract;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.ViewModels.RightPanel;
using Caliburn.Micro;

namespace FiberizerWeb.ViewModels
{
    public class CableViewModel : CollectionViewModel
    {
        /// <summary>
        /// The location whose cable list holds this view model; RemoveAsync detaches from it and
        /// EditAsync passes it to the dialog.
        /// </summary>
        private readonly LocationViewModel _locationViewModel;
        private readonly RightPanelManagerViewModel _rightPanelManagerViewModel = IoC.Get<RightPanelManagerViewModel>();
        private readonly IMessageBoxService _messageBoxService = IoC.Get<IMessageBoxService>();
        private readonly IExceptionHandler _exceptionHandler = IoC.Get<IExceptionHandler>();
        private Cable _cable;
        private readonly InfrastructureProvider _infrastructureProvider = IoC.Get<InfrastructureProvider>();
        private Dictionary<Guid, CableType> _cableTypes;
        private readonly FilesPanelViewModel _filesPanel = IoC.Get<FilesPanelViewModel>();

        public CableViewModel(Cable cable, LocationViewModel locationViewModel)
        {
            _locationViewModel = locationViewModel;
            // Id is copied once here, so reassigning Cable later does not change the id used by
            // GetFiles, EditAsync and RemoveAsync.
            Id = cable.Id;
            Cable = cable;
            CableTypes = _infrastructureProvider.Infrastructure.Prototypes.CableTypes;
        }

        public override bool CanShowFiles => true;

        public override async Task<PagingFilesResult> GetFiles(FiberizerShared.GetFilesInfo info, FileQuerySettings querySettings)
        {
            // Files are filtered by this cable's Id through the files panel's current action
            // filter parameters.
            return FromApiResult(await DataStore.Current.GetFilterFiles(_filesPanel.ActionFilterParameters.GetFilterParameters(Id), info, querySettings));
        }

        public Cable Cable
        {
            get { return _cable; }
            set
            {
                // Reference equality, so assigning the same instance raises no notifications.
                if (_cable == value) return;
                _cable = value;
                NotifyOfPropertyChange(() => Cable);
                // DisplayName is derived from Cable, so it is raised too.
                NotifyOfPropertyChange(() => DisplayName);
            }
        }

        public string DisplayName => Cable?.Name;

        public Dictionary<Guid, CableType> CableTypes
        {
            get { return _cableTypes; }
            set
            {
                if (_cableTypes == value) return;
                _cableTypes = value;
                NotifyOfPropertyChange(() => CableTypes);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException if the cable's ProtoCableId has no entry in CableTypes.
        /// </summary>
        public CableType SelectedCableType => CableTypes[Cable.ProtoCableId];

        public async Task<bool> EditAsync()
        {
            var locationVms = IoC.Get<CollectionsPanelViewModel>().MyNetwork.Children.OfType<LocationViewModel>().ToList();
            var vm = new AddCableViewModel(CableTypes, locationVms, _locationViewModel, this);
            // Awaits until the panel closes; on false nothing is changed or saved.
            bool dialogResult = await _rightPanelManagerViewModel.ShowOverlapRightPanel(vm);

            if (dialogResult)
            {
                vm.ApplyChanges(Cable);
                // ApplyChanges mutates the existing Cable instance, so the setter never runs and
                // DisplayName must be raised here.
                NotifyOfPropertyChange(() => DisplayName);

                Guid targetCableId = Id;
                // Stale location views are pruned before the cable is added to the new location,
                // routes are cleaned next, and the cable is saved last.
                await ClearObsoleteCableLocationsAsync(targetCableId);
                await AddIfNeededCableToAdjacentLocationAsync(vm, Cable);

                await IoC.Get<IRemoveObsoleteCableRoutesTask>().RunAsync();
                await _exceptionHandler.RunSafelySave(DataStore.Current.UpdateCable(Cable));
            }

            return dialogResult;
        }

        private async Task ClearObsoleteCableLocationsAsync(Guid targetCableId)
        {
            var locationVms = IoC.Get<CollectionsPanelViewModel>().MyNetwork.Children.OfType<LocationViewModel>();
            foreach (var location in locationVms)
            {
                // SingleOrDefault throws if one location shows the same cable more than once.
                var cable = location.CablesViewModel.SingleOrDefault(x => x.Cable.Id == targetCableId);
                // A view entry is kept while the location's model still lists the cable id; only
                // entries the model no longer references are removed and that location saved.
                if (cable == null || location.Location.Cables.Contains(targetCableId)) continue;
                location.CablesViewModel.Remove(cable);
                await _exceptionHandler.RunSafelySave(DataStore.Current.UpdateLocation(location.Location));
            }
        }

        private async Task AddIfNeededCableToAdjacentLocationAsync(AddCableViewModel vm, Cable newCable)
        {
            // Addind cable to the given Location

            if (vm.B.SelectedLocation == null) return;
            var cables = vm.B.SelectedLocation.CablesViewModel.ToList();
            var targetCableId = newCable.Id;

            // A new view model is added and the location saved only when the location does not
            // already show this cable; otherwise the existing entry is refreshed.
            if (cables.All(x => x.Cable.Id != targetCableId))
            {
                vm.B.SelectedLocation.CablesViewModel.Add(new CableViewModel(newCable, vm.B.SelectedLocation));
                await _exceptionHandler.RunSafelySave(DataStore.Current.UpdateLocation(vm.B.SelectedLocation.Location));
            }
            else
            {
                cables.Single(x => x.Cable.Id == targetCableId).Refresh();
            }
        }

        public async Task RemoveAsync()
        {
            _rightPanelManagerViewModel.CloseIfOpenOverlapRightPanel();

            if (!await _messageBoxService.AskDelete(string.Format(Strings.IDS_Are_you_sure_you_want_to_delete_X, DisplayName), Strings.IDS_Remove_cable)) return;

            // Gathered and materialised before RemoveCable, so the locations to save are known
            // before the graph changes.
            var locationsWithCable = _infrastructureProvider.Graph.Locations.Values.Where(x => x.Cables.Contains(Id)).ToList();
            _locationViewModel.RemoveCable(this);
            await IoC.Get<IRemoveObsoleteCableRoutesTask>().RunAsync();

            foreach (var location in locationsWithCable)
            {
                await _exceptionHandler.RunSafelySave(DataStore.Current.UpdateLocation(location));
            }

            // The cable is deleted only after every affected location has been saved.
            await _exceptionHandler.RunSafelySave(DataStore.Current.DeleteCables(new [] { Id }));
        }
    }
}
