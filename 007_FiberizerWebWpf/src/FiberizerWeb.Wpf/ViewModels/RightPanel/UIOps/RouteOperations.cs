/*
 * Keeps the route tree in the collections panel in step with the data store. The dialog-driven
 * entry points ask the user through a dialog or the overlapping right panel. They then call the
 * store-facing methods, which await a call on _dataStore.Current and then apply the same change
 * locally through the matching On... method. The On... methods touch only view models, the two id
 * caches and the RTU connection lists, and they take already-built API objects. LoadRoutes builds
 * the initial tree and fills the caches, and every later add, update and delete finds its view
 * models through those caches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerApi.Shared.Models;
using FiberizerWeb.Abstract;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.RightPanel;
using InventoryProj.Common.PCL.Utils;
using Languages;

namespace FiberizerWeb.ViewModels.UIOps
{
    /// <summary>
    /// Holds no tree of its own: the visible tree lives in _collectionsPanel.MyRoutes, and the
    /// caches below only index nodes by id.
    /// </summary>
    public class RouteOperations
    {
        private readonly DataStore _dataStore;
        private readonly RightPanelManagerViewModel _rightPanelManagerViewModel;
        private readonly CollectionsPanelViewModel _collectionsPanel;
        private readonly IWindowManager _windowsManager;
        private readonly IExceptionHandler _exceptionHandler;

        private readonly IMessageBoxService _messageBoxService;
        /// <summary>
        /// Maps collection ids to view models and is filled by LoadRoutesRecursively and
        /// OnAddRouteColllection. Parent lookups assume the parent collection was cached before its
        /// children arrive.
        /// </summary>
        private readonly CollectionViewModelCache<RouteCollectionViewModel> _routeCollectionCache = new CollectionViewModelCache<RouteCollectionViewModel>();
        /// <summary>
        /// Maps route ids to view models, so that update and delete notifications can find the node
        /// to change.
        /// </summary>
        private readonly CollectionViewModelCache<RouteViewModel> _routesCache = new CollectionViewModelCache<RouteViewModel>();
        
        public RouteOperations(DataStore dataStore, CollectionsPanelViewModel collectionsPanel, IWindowManager windowsManager,
            IExceptionHandler exceptionHandler, IMessageBoxService messageBoxService,
            RightPanelManagerViewModel rightPanelManagerViewModel)
        {
            _dataStore = dataStore;
            _collectionsPanel = collectionsPanel;
            _windowsManager = windowsManager;
            _exceptionHandler = exceptionHandler;
            _messageBoxService = messageBoxService;
            _rightPanelManagerViewModel = rightPanelManagerViewModel;
        }
        
        /// <summary>
        /// The panel's result is false when the user does not confirm, and then nothing is sent to
        /// the store.
        /// </summary>
        public async Task AddRoute(Guid? parentId = null)
        {
            var vm = new AddOrEditRouteViewModel();
            if (!await _rightPanelManagerViewModel.ShowOverlapRightPanel(vm))
            {
                return;
            }

            await _exceptionHandler.RunSafelySave(async () =>
            {
                var routeToAdd = new ApiRoute {NameA = vm.NameA, NameB = vm.NameB};
                // The route is created first because the connection needs the id the store assigns
                // to the new route.
                var result = await AddRoute(routeToAdd, parentId);
                if (vm.Connection != null)
                {
                    vm.Connection.RouteId = result.Id;
                    await AddRtuRouteConnection(result.Id, vm.Connection);
                }
            });
        }

        public async Task AddCollection(Guid? parentId = null)
        {
            // Names come from the selected collection when it is a collection, otherwise from the
            // root. The proposed name and the NameAlreadyUsedRule both avoid them.
            var usedNames = GetCollectionUsedNamesOnCurrentLevel().ToList();
            var newDialogViewModel =
                new NewDialogViewModel(Strings.IDS_Create_collection)
                {
                    Name = NewCollectionNameAlgoritm.GenerateNewName(Strings.IDS_ProposeCollectionName, usedNames, false)
                }.AddNameValidationRule(new NameProhibitedSymbolRule(),
                    new NameProhibitedOnWindowsRule(),
                    new NameAlreadyUsedRule(usedNames));

            await _windowsManager.ShowDialogAsync(newDialogViewModel);

            if (newDialogViewModel.IsOkPressed)
            {
                await _exceptionHandler.RunSafelySave(async () =>
                {
                    await AddRouteCollection(newDialogViewModel.Name, parentId);
                });
            }
        }

        public async Task DeleteRouteCollection(RouteCollectionViewModel routeCollectionVm)
        {
            // Without confirmation nothing is deleted. Deleting a collection moves its children up
            // one level (see OnDeleteRouteCollections).
            if (!await _messageBoxService.AskDelete(
                string.Format(Strings.IDS_Are_you_sure_you_want_to_delete_X, routeCollectionVm.Name),
                Strings.IDS_Remove_collection, Strings.IDS_RemoveRouteCollectionNote))
            {
                return;
            }

            // Calling the Guid overload starts the deletion at once, and RunSafelySave receives
            // the task that is already running.
            await _exceptionHandler.RunSafelySave(DeleteRouteCollection(routeCollectionVm.Id));
        }

        public async Task DeleteRoute(RouteViewModel routeVm)
        {
            if (!await _messageBoxService.AskDelete(
                string.Format(Strings.IDS_Are_you_sure_you_want_to_delete_X, routeVm.Name),
                Strings.IDS_Remove_route, null))
            {
                return;
            }

            await _exceptionHandler.RunSafelySave(DeleteRoute(routeVm.Id));
        }

        /// <summary>
        /// The dialog is built from the existing route, so its OriginalCollection and Connection
        /// start from the route's current state.
        /// </summary>
        public async Task EditRoute(RouteViewModel routeViewModel)
        {
            var vm = new AddOrEditRouteViewModel(routeViewModel);
            if (!await _rightPanelManagerViewModel.ShowOverlapRightPanel(vm))
            {
                return;
            }

            await _exceptionHandler.RunSafelySave(async () =>
            {
                var apiRoute = new ApiRoute { Id = routeViewModel.Id, NameA = vm.NameA, NameB = vm.NameB };
                await UpdateRoute(apiRoute);
                // Connection work runs only when the dialog reports a change. No original
                // connection means add, a cleared one means delete, and any other change means
                // replace.
                if (vm.ConnectionChanged)
                {
                    if (vm.OriginalCollection == null)
                    {
                        vm.Connection.RouteId = apiRoute.Id;
                        await AddRtuRouteConnection(apiRoute.Id, vm.Connection);
                    }
                    else
                    {
                        if (vm.Connection == null)
                        {
                            await DeleteRtuRouteConnection(apiRoute.Id);
                        }
                        else
                        {
                            vm.Connection.RouteId = apiRoute.Id;
                            // The old connection is deleted before the new one is added, since
                            // both calls are keyed only by the route id.
                            await DeleteRtuRouteConnection(apiRoute.Id);
                            await AddRtuRouteConnection(apiRoute.Id, vm.Connection);
                        }
                    }
                }
            });
        }
        
        public async Task Rename(RouteCollectionViewModel routeCollectionVm)
        {
            var usedNames = GetCollectionUsedNamesOnCurrentLevel().ToList();
            // The collection's own name is removed from the list, so keeping the same name still
            // passes NameAlreadyUsedRule. List.Remove drops only the first match.
            usedNames.Remove(routeCollectionVm.Name);

            var renameDialogVm =
                new RenameDialogViewModel(Strings.IDS_Rename_collection, routeCollectionVm.Name)
                    .AddNameValidationRule(new NameProhibitedSymbolRule(),
                        new NameProhibitedOnWindowsRule(),
                        new NameAlreadyUsedRule(usedNames));

            await _windowsManager.ShowDialogAsync(renameDialogVm);

            if (renameDialogVm.IsOkPressed)
            {
                // As with deletion, the rename task is already running when RunSafelySave receives
                // it.
                await _exceptionHandler.RunSafelySave(RenameRouteCollection(routeCollectionVm, renameDialogVm.Name));
            }
        }
        
        /// <summary>
        /// Returns the route as created by the store, not the argument, so callers get its assigned
        /// Id.
        /// </summary>
        public async Task<ApiRoute> AddRoute(ApiRoute routeToAdd, Guid? parentId)
        {
            var created = await _dataStore.Current.AddRoute(routeToAdd, parentId);
            OnAddRoute(created);
            _collectionsPanel.SelectAndExpandCollection(created.Id);

            return created;
        }

        public void OnAddRoute(ApiRoute apiRoute)
        {
            // The route goes under the first collection in Collections, or to the root when the
            // list is null or empty. For example, Collections [c1, c2] places it only under c1.
            Guid? parentId = apiRoute.Collections?.Select(x => (Guid?)x.Id).FirstOrDefault();
            var routeVm = new RouteViewModel(apiRoute);
            _routesCache.Add(routeVm);
            if (parentId != null)
            {
                // The parent must already be in the cache, because the result is used without a
                // null check.
                var parentCollectionVm = _routeCollectionCache.Get(parentId.Value);
                routeVm.Parent = parentCollectionVm;
                parentCollectionVm.Childs.AddSorted(routeVm, RouteOrCollectionViewModel.RouteComparer);
            }
            else
            {
                _collectionsPanel.MyRoutes.Childs.AddSorted(routeVm, RouteOrCollectionViewModel.RouteComparer);
            }
        }

        public async Task AddRtuRouteConnection(Guid routeId, ApiRtuRouteConnection connection)
        {
            var created = await _dataStore.Current.AddRtuRouteConnection(routeId, connection);
            OnAddRtuRouteConnection(created);
        }

        /// <summary>
        /// A null connection is ignored.
        /// </summary>
        public void OnAddRtuRouteConnection(ApiRtuRouteConnection connection)
        {
            if (connection != null)
            {
                // Single throws unless exactly one RTU directly under MyInstruments has the
                // connection's RtuId.
                var rtu =
                    _collectionsPanel.MyInstruments.Childs.OfType<RtuViewModel>().Single(x => x.Id == connection.RtuId);
                if (rtu.Model.Connections == null)
                {
                    // The connection list is created on first use, because models may arrive with
                    // a null list.
                    rtu.Model.Connections = new List<ApiRtuRouteConnection>();
                }

                rtu.Model.Connections.Add(connection);
                // Only a selected route needs to be told, so that it can refresh its connected-RTU
                // display.
                if ((object)_collectionsPanel.SelectedCollection is RouteViewModel selectedRoute)
                {
                    selectedRoute.NotifyConnectedRtu();
                }
            }
        }
        
        public async Task UpdateRoute(ApiRoute apiRoute)
        {
            await _dataStore.Current.UpdateRoute(apiRoute);
            OnUpdateRoute(apiRoute);
        }

        /// <summary>
        /// Ids missing from the cache are ignored, so updates for routes not in the tree do
        /// nothing.
        /// </summary>
        public void OnUpdateRoute(ApiRoute apiRoute)
        {
            var routeVm = _routesCache.Get(apiRoute.Id);
            routeVm?.Update(apiRoute);
        }

        public async Task AddRouteCollection(string name, Guid? parentId)
        {
            var apiCollection = await _dataStore.Current.AddRouteCollection(name, parentId);
            OnAddRouteColllection(apiCollection);
            _collectionsPanel.SelectAndExpandCollection(apiCollection.Id);
        }

        /// <summary>
        /// The parent comes from ParentId here, while routes take it from their Collections list.
        /// </summary>
        public void OnAddRouteColllection(ApiRouteCollection apiRouteCollection)
        {
            var routeCollectionVm = new RouteCollectionViewModel(apiRouteCollection);
            _routeCollectionCache.Add(routeCollectionVm);
            Guid? parentId = apiRouteCollection.ParentId;
            if (parentId != null)
            {
                var parent = _routeCollectionCache.Get(parentId.Value);
                routeCollectionVm.Parent = parent;
                parent.Childs.AddSorted(routeCollectionVm, RouteOrCollectionViewModel.RouteComparer);
            }
            else
            {
                _collectionsPanel.MyRoutes.Childs.AddSorted(routeCollectionVm, RouteOrCollectionViewModel.RouteComparer);
            }
        }

        public async Task DeleteRouteCollection(Guid collectionId)
        {
            await _dataStore.Current.DeleteRouteCollection(collectionId);
            OnDeleteRouteCollections(new List<Guid> {collectionId});
        }

        /// <summary>
        /// Deleting a collection does not delete its contents. Each child moves to the deleted
        /// collection's parent, or to the root when it had none. For example, with A containing B
        /// and B containing route r, deleting B puts r under A with Parent set to A. Ids missing
        /// from the cache are skipped.
        /// </summary>
        public void OnDeleteRouteCollections(List<Guid> collectionIds)
        {
            foreach (var collectionId in collectionIds)
            {
                var routeCollectionVm = _routeCollectionCache.Get(collectionId);
                if (routeCollectionVm != null)
                {
                    _routeCollectionCache.Remove(collectionId);
                    var routeCollectionVmParent = routeCollectionVm.Parent;
                    foreach (var child in routeCollectionVm.Childs)
                    {
                        if (routeCollectionVmParent == null)
                        {
                            _collectionsPanel.MyRoutes.Childs.AddSorted(child, RouteOrCollectionViewModel.RouteComparer);
                        }
                        else
                        {
                            routeCollectionVmParent.Childs.AddSorted(child, RouteOrCollectionViewModel.RouteComparer);
                        }

                        // The parent reference is reset after each insertion, so the child points
                        // at its new container.
                        child.Parent = routeCollectionVmParent;
                    }

                    // Root-level nodes are removed through MyRoutes.RemoveChild and nested ones
                    // from their parent's Childs.
                    if (routeCollectionVmParent == null)
                    {
                        _collectionsPanel.MyRoutes.RemoveChild(routeCollectionVm);
                    }
                    else
                    {
                        routeCollectionVmParent.Childs.Remove(routeCollectionVm);
                    }
                }
            }
        }

        public async Task DeleteRoute(Guid routeId)
        {
            await _dataStore.Current.DeleteRoute(routeId);
            OnDeleteRoutes(new List<Guid> { routeId });
        }
        
        public void OnDeleteRoutes(List<Guid> routeIds)
        {
            foreach (var routeId in routeIds)
            {
                var routeVm = _routesCache.Get(routeId);
                if (routeVm != null)
                {
                    _routesCache.Remove(routeId);
                    var parentRouteCollectionVm = routeVm.Parent;
                    // Finds the one RTU whose connection list mentions this route. SingleOrDefault
                    // throws if two RTUs do, and null means the route had no connection.
                    var tmp = _collectionsPanel.MyInstruments.Childs.OfType<RtuViewModel>().Select(x => x.Model.Connections).SingleOrDefault(x => x != null && x.Any(y => y.RouteId == routeId));
                    if (tmp != null)
                    {
                        // This also expects only one connection per route within that RTU's list.
                        var removedItem = tmp.Single(x => x.RouteId == routeId);
                        tmp.Remove(removedItem);
                    }

                    if (parentRouteCollectionVm == null)
                    {
                        _collectionsPanel.MyRoutes.RemoveChild(routeVm);
                    }
                    else
                    {
                        parentRouteCollectionVm.Childs.Remove(routeVm);
                    }
                }
            }
        }

        public async Task DeleteRtuRouteConnection(Guid routeId)
        {
            await _dataStore.Current.DeleteRtuRouteConnection(routeId);
            OnDeleteRtuRouteConnection(routeId);
        }

        /// <summary>
        /// The connection is found through the panel by route id. When none is found, nothing
        /// changes.
        /// </summary>
        public void OnDeleteRtuRouteConnection(Guid routeId)
        {
            var conn = _collectionsPanel.GetRtuRouteConnection(routeId);
            if (conn != null)
            {
                // As in OnAddRtuRouteConnection, exactly one RTU must match the connection's
                // RtuId.
                var rtu = _collectionsPanel.MyInstruments.Childs.OfType<RtuViewModel>().Single(x => x.Id == conn.RtuId);
                rtu.Model.Connections.Remove(conn);
            }
        }

        public async Task RenameRouteCollection(RouteCollectionViewModel routeCollectionVm, string newName)
        {
            await _dataStore.Current.RenameRouteCollection(routeCollectionVm.Id, newName);
            OnRenameCollection(routeCollectionVm, newName);
        }

        public void OnRenameCollection(RouteCollectionViewModel routeCollectionVm, string newName)
        {
            routeCollectionVm.Name = newName;
        }

        /// <summary>
        /// Only the name is compared. The collection id must already be in the cache, because the
        /// result is used without a null check.
        /// </summary>
        public void OnUpdateRouteCollection(ApiRouteCollection apiRouteCollection)
        {
            var collectionVm = _routeCollectionCache.Get(apiRouteCollection.Id);
            if (apiRouteCollection.Name != collectionVm.Name)
            {
                OnRenameCollection(collectionVm, apiRouteCollection.Name);
            }
        }
        
        /// <summary>
        /// Derives one port status per connected route from the RTUs that have monitoring enabled,
        /// then builds the tree from the root with no parent.
        /// </summary>
        public ObservableCollection<RouteOrCollectionViewModel> LoadRoutes(
            Dictionary<Guid, ApiRoute> routesMap,
            List<ApiRouteCollection> collections, List<Guid> routeIds, List<RtuViewModel> rtus)
        {
            // A port is ok when it has never failed, or when its last failure is not later than
            // its last success. For example, a failure at 10:00 and a success at 10:05 gives ok,
            // and equal times also give ok. A failure with no success gives fail.
            Func<ApiRtuPort, bool> isOk = apiRtuPort =>
            {
                if (apiRtuPort.LastFailed == null)
                {
                    return true;
                }

                if (apiRtuPort.LastSucceeded == null)
                {
                    return false;
                }

                if (apiRtuPort.LastFailed <= apiRtuPort.LastSucceeded)
                {
                    return true;
                }
				    
                return false;
            };

            // Port numbers on the RTU start at zero, while connection port numbers start at one.
            // So connection port 3 joins RTU port 2, and Port is set back to 2 + 1 = 3. Disabled
            // ports, ports never measured and connections with an empty route id are dropped.
            // ToDictionary throws if two connections share a route id. The .Value reads cannot
            // fail: ok with no failure implies a success exists by the earlier filter, and fail
            // implies a failure date exists.
            var routeIdToPortStatus = rtus.Where(x => x.Model.IsMonitoringEnabled).SelectMany(x => x.Model.Ports.Join(
                    x.Model.Connections ?? Enumerable.Empty<ApiRtuRouteConnection>(),
                    port => port.PortNumber,
                    connection => connection.PortNumber - 1,
                    (rtuPort, rtuRouteConnection) => new { RtuPort = rtuPort, RtuRouteConnection = rtuRouteConnection }))
                .Where(x => x.RtuPort.State != "disabled")
                .Where(x => x.RtuPort.LastSucceeded != null || x.RtuPort.LastFailed != null)
                .Where(x => x.RtuRouteConnection.RouteId != Guid.Empty)
                .Select(x => new
                {
                    x.RtuRouteConnection.RouteId,
                    ApiRtuPortStatus = new ApiRtuPortStatus
                    {
                        Status = isOk(x.RtuPort) ? "ok" : "fail",
                        MeasurementDate = isOk(x.RtuPort) ? x.RtuPort.LastSucceeded.Value : x.RtuPort.LastFailed.Value,
                        Port = x.RtuPort.PortNumber + 1
                    }
                })
                .ToDictionary(x => x.RouteId, x => x.ApiRtuPortStatus);
            return LoadRoutesRecursively(routesMap, collections, routeIds, routeIdToPortStatus, rtus, null);
        }
               
        /// <summary>
        /// Collections are added before routes at each level. Each collection's Childs are built,
        /// with the collection as their parent, before it is added and cached.
        /// </summary>
        private ObservableCollection<RouteOrCollectionViewModel> LoadRoutesRecursively(Dictionary<Guid, ApiRoute> routesMap, List<ApiRouteCollection> collections,
            List<Guid> routeIds, Dictionary<Guid, ApiRtuPortStatus> routeIdToPortStatus, List<RtuViewModel> rtus, RouteCollectionViewModel parent = null)
        {
            var collection = new ObservableCollection<RouteOrCollectionViewModel>();

            if (collections != null && collections.Any())
            {
                foreach (var myCol in collections)
                {
                    var collectionVm = new RouteCollectionViewModel(parent, myCol);
                    collectionVm.Childs = LoadRoutesRecursively(routesMap, myCol.Children, myCol.Routes, routeIdToPortStatus, rtus, collectionVm);
                    collection.Add(collectionVm);
                    _routeCollectionCache.Add(collectionVm);
                }
            }

            if (routeIds != null && routeIds.Any())
            {
                // Every route id must be a key in routesMap, otherwise the indexer throws.
                foreach (var myRoute in routeIds.Select(routeId => new RouteViewModel(parent, routesMap[routeId])))
                {
                    if (routeIdToPortStatus.ContainsKey(myRoute.Model.Id))
                    {
                        myRoute.SetRtuStatus(myRoute.Model.Id, routeIdToPortStatus[myRoute.Model.Id]);
                        var rtu = CollectionsPanelViewModel.GetConnectedRtu(rtus, myRoute.Model.Id);
                        if (rtu != null)
                        {
                            // An RTU's LastStatusOk becomes false as soon as any of its routes
                            // fails, and becomes true only while it is still null. For example,
                            // route statuses ok, fail, ok give null, then true, then false, and it
                            // stays false. The outcome does not depend on route order.
                            var isOk = routeIdToPortStatus[myRoute.Model.Id].Status == "ok";
                            if (isOk)
                            {
                                if (rtu.LastStatusOk == null)
                                {
                                    rtu.LastStatusOk = true;
                                }
                            }

                            if (!isOk)
                            {
                                rtu.LastStatusOk = false;
                            }
                        }
                    }

                    collection.Add(myRoute);
                    _routesCache.Add(myRoute);
                }
            }

            return collection;
        }

        /// <summary>
        /// Returns the names of collections directly under the selected collection, or directly
        /// under the root when the selection is a route or not a collection.
        /// </summary>
        private IEnumerable<string> GetCollectionUsedNamesOnCurrentLevel()
        {
            if (_collectionsPanel.SelectedCollection is RouteCollectionViewModel)
            {
                return _collectionsPanel.SelectedCollection.Children.OfType<RouteCollectionViewModel>()
                    .Select(x => x.Name);

            }
            return _collectionsPanel.MyRoutes.Children.OfType<RouteCollectionViewModel>().Select(x => x.Name);
        }
    }
}
