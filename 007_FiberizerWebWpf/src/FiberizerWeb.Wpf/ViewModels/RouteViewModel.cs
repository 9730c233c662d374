/*
 * Presents one fiber route to the UI: its display names, its API model, its file list and file
 * positions fetched from DataStore, and a history of RTU port statuses. SetRtuStatus keeps that
 * history ordered newest first and makes the head current. SaveLastMeasurementAsync relies on that
 * order when it asks the connected RTU, through a dialog that runs a SignalR call, to save the
 * latest measurement as a SOR file. Deleting and editing are handed to RouteOperations. The
 * connected RTU is looked up in the collections panel by the route's id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Fiberizer.Common;
using Fiberizer.Dal.Models;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.UIOps;
using Languages;

namespace FiberizerWeb.ViewModels
{
    public class RouteViewModel : RouteOrCollectionViewModel
	{
        /// <summary>
        /// Services are resolved from the Caliburn IoC container as each instance is built, so the
        /// container must be configured before any route view model is created.
        /// </summary>
        private readonly RouteOperations _routeOps = IoC.Get<RouteOperations>();
        private readonly CollectionsPanelViewModel _collectionsPanel = IoC.Get<CollectionsPanelViewModel>();
        private readonly IWindowManager _windowManager = IoC.Get<IWindowManager>();
        private readonly FilesPanelViewModel _filesPanel = IoC.Get<FilesPanelViewModel>();


        private string _invertName;
		public string InvertName
		{
			get { return _invertName; }
            set
            {
                if (value == _invertName)
                    return;
                _invertName = value;
                NotifyOfPropertyChange(() => InvertName);
            }
		}

        private ApiRoute _model;
		public ApiRoute Model
		{
            get { return _model; }
            set
            {
                if (Equals(value, _model))
                    return;
                _model = value;
                NotifyOfPropertyChange(() => Model);
            }
		}

        /// <summary>
        /// Chains to the other constructor first, so Id, names and Model are filled before Parent
        /// is set.
        /// </summary>
        public RouteViewModel(RouteCollectionViewModel parent, ApiRoute apiRoute) : this(apiRoute)
        {
            Parent = parent;
        }

        public RouteViewModel(ApiRoute apiRoute)
		{
            // Id is set only here; Update replaces names and Model but leaves Id, which GetFiles
            // and ConnectedRtu use.
            Id = apiRoute.Id;
            Update(apiRoute);
		}

	    public void Update(ApiRoute apiRoute)
		{
			Name = apiRoute.FullName();
			InvertName = apiRoute.InvertFullName();
			Model = apiRoute;
		}

        public async Task Delete()
		{
            await _routeOps.DeleteRoute(this);
        }

        public async Task Edit()
        {
            await _routeOps.EditRoute(this);
        }

        private PortStatusViewModel _currentPortStatus;
        public PortStatusViewModel CurrentPortStatus
        {
            get { return _currentPortStatus; }
            set
            {
                if (Equals(value, _currentPortStatus)) 
                    return;
                _currentPortStatus = value;
                NotifyOfPropertyChange(() => CurrentPortStatus);
            }
        }

        private ObservableCollection<PortStatusViewModel> _portStatuses;
        public ObservableCollection<PortStatusViewModel> PortStatuses
		{
            get { return _portStatuses; }
            set
            {
                if (Equals(value, _portStatuses))
                    return;
                _portStatuses = value;
                NotifyOfPropertyChange(() => PortStatuses);
            }
        }


        public override bool CanShowFiles => true;
        public override bool CanGetFilePosition => true;

        /// <summary>
        /// Files are queried by the route Id, and the API result is converted through
        /// FromApiResult.
        /// </summary>
        public override async Task<PagingFilesResult> GetFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            var apiResult = await DataStore.Current.GetRouteFiles(Id, info, querySettings);
            return FromApiResult(apiResult);
        }

        public override async Task<int> GetFilePosition(Guid fileId)
        {
            // Uses Model.Id and query settings freshly built by the files panel, not settings
            // passed in by the caller.
            return await DataStore.Current.GetFilePositionInRoute(Model.Id, fileId, _filesPanel.CreateFileQuerySettings());
        }

        public string Path => GetPath();

        /// <summary>
        /// Looked up anew on every read; NotifyConnectedRtu makes bindings read it again.
        /// </summary>
        public RtuViewModel ConnectedRtu => _collectionsPanel.GetRtu(Id);

        public void NotifyConnectedRtu()
        {
            NotifyOfPropertyChange(() => ConnectedRtu);
        }

		/// <summary>
		/// Inserts one status and recomputes flags over the whole list: IsLast marks index 0,
		/// IsEvenPosition alternates from index 0, and CurrentPortStatus becomes index 0.
		/// </summary>
		public void SetRtuStatus(Guid routeId, ApiRtuPortStatus portStatus, bool canSaveSorFile = true)
        {	
			if (PortStatuses == null)
            {
                PortStatuses = new ObservableCollection<PortStatusViewModel>();
			}

            // The old head loses IsLast first, because the new entry may take index 0 and only the
            // head should keep the flag.
            if (PortStatuses.Any())
            {
                PortStatuses[0].IsLast = false;
            }

            // The comparer compares y to x, reversing date order, so later MeasurementDate values
            // go first; adding a status older than the head leaves the head in place.
            PortStatuses.AddSorted(new PortStatusViewModel() { PortStatus = portStatus }, (x, y) => y.PortStatus.MeasurementDate.CompareTo(x.PortStatus.MeasurementDate));

			// Stripe flags are rewritten for every item because an insertion shifts later indexes;
			// with four items, indexes 0 and 2 get true and 1 and 3 get false.
			for (var i = 0; i < PortStatuses.Count; i += 2)
			{
                PortStatuses[i].IsEvenPosition = true;
			}

			for (var i = 1; i < PortStatuses.Count; i += 2)
			{
                PortStatuses[i].IsEvenPosition = false;
			}

            if (PortStatuses.Any())
            {
                PortStatuses[0].IsLast = true;
            }
                       
		    // CurrentPortStatus is the newest entry, not necessarily the one just added, so
		    // canSaveSorFile is applied to that newest entry.
		    CurrentPortStatus = PortStatuses[0];
            CurrentPortStatus.CanSaveSorFile = canSaveSorFile;
		}

	    /// <summary>
	    /// Does nothing when no RTU is connected to this route.
	    /// </summary>
	    public void SelectRtu()
	    {
	        var rtuVm = ConnectedRtu;
	        if (rtuVm != null)
	        {
	            _collectionsPanel.SelectAndExpandCollection(rtuVm.Id);
	        }
	    }

        /// <summary>
        /// Needs SetRtuStatus to have run first, since First() requires a non-empty PortStatuses.
        /// Also needs a connected RTU, whose Id and address the dialog uses.
        /// </summary>
        public async Task SaveLastMeasurementAsync()
        {
            var lastPortStatusVm = PortStatuses.First();
            var lastPortStatus = lastPortStatusVm.PortStatus;
            // Port is one-based in the status, while the hub call takes a zero-based index: port 3
            // is sent as 2.
            var portIndex = lastPortStatus.Port - 1;

            bool isOk = lastPortStatus.Status == "ok";
            string proposedSorFileName = Name +"_"+ lastPortStatus.Status + "_" + lastPortStatus.MeasurementDate.ToString("yyyy-MM-ddTHH:mm:ssZ");
            // Stays empty unless the hub call inside the dialog returns an id; the lambda writes
            // this local, so it is read only after the dialog closes.
            var sorFileId = Guid.Empty;
            var getLastMeasurementDialogVm = new RtuDialogViewModel()
            {
                HeaderText = "Retrieving the latest measurement",
                RtuId = ConnectedRtu.Id,
                RtuBaseAddress = ConnectedRtu.Model.Address,
                IsAutoClose = true,
                SignalRCommands = new List<RtuDialogViewModel.SignalRCommand>
                {
                    new RtuDialogViewModel.SignalRCommand
                    {
                        AsyncMethod = async hubProxy =>
                        {
                            // Returns resulting SOR id
                            sorFileId = await hubProxy.Invoke<Guid>("SetRtuRouteLastMeasurementAsync", portIndex, isOk, Id, proposedSorFileName);
                        }
                    }
                }
            };
            await _windowManager.ShowDialogAsync(getLastMeasurementDialogVm);
            // The file list is refreshed and the status linked to the new file only when the
            // dialog ended with OK and a non-empty id came back.
            if (getLastMeasurementDialogVm.IsOkPressed)
            {
                if (sorFileId != Guid.Empty)
                {
                    _filesPanel.ClearCheckedItems();
                    await _filesPanel.RefreshItemsAsync();
                    // To navigate in file list
                    lastPortStatusVm.SorFileId = sorFileId;
                }
            }
        }
    }
}
