/*
 * Holds the root nodes of the collections tree (tags, filters, instruments, reports, routes,
 * network, net routes, fiber types and proto cables), rebuilds them from the data store when a
 * project loads, and offers lookups and add, rename and delete helpers for them. Init must run
 * before LoadProject, because LoadProject uses the operation helpers that Init resolves.
 * SetRootsFromModelProvider must run after LoadProject, because it gathers the freshly built root
 * properties into Roots, which the recursive search, selection and tag methods walk. The report
 * helpers call DataStore.Current first and then the matching On... method, which changes only the
 * in-memory tree; those On... methods are public, so they can also be called on their own.
 */
using Caliburn.Micro;
using FiberizerWeb.Abstract;
using FiberizerWeb.Models;
using FiberizerWeb.Utils;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerApi.Shared.Models;
using FiberizerWeb.ServiceClients.WebApi;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Linq;
using System.Threading.Tasks;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ViewModels.UIOps;
using InventoryProj.Common.PCL.Utils;
using FiberizerWeb.Shared.Abstract;
using Fiberizer.Common;
using System.Configuration;
using System.Windows;
using AutoMapper;
using SchemeEditor.Infrastucture;
using FiberizerWeb.ViewModels.Filter;
using SchemeEditorShared.V2;

namespace FiberizerWeb.ViewModels
{
    public class CollectionsPanelViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Static, so every instance shares one mapper built from FiberizerWebMappingProfile;
        /// OnAddReport uses it to turn an ApiReport into a ReportTagViewModel.
        /// </summary>
        private static readonly IMapper FiberizerWebMapper = new MapperConfiguration(cfg => cfg.AddProfile<FiberizerWebMappingProfile>()).CreateMapper();
        private readonly IApplicationLogger _applicationLogger;
        private CollectionViewModel _selectedCollection;

        /// <summary>
        /// This and the next field stay null until Init resolves them from IoC; LoadProject
        /// dereferences both.
        /// </summary>
        private RouteOperations _routeOps;
        private CollectionOperations _collectionOps;

        /// <summary>
        /// Set only for a local data store and null for a cloud one; LoadProject disposes the
        /// previous watcher before assigning a new one.
        /// </summary>
        private IOxFileSystemWatcher _oxFileSystemWatcher;

		#region Properties

        public CollectionViewModel SelectedCollection
        {
            get { return _selectedCollection; }
            set
            {
                // Reassigning the same item returns early, so no change notification or log entry
                // is raised.
                if (_selectedCollection == value)

                    return;

                _selectedCollection = value;

                NotifyOfPropertyChange(() => SelectedCollection);

                _applicationLogger.Information($"Selecting collection '{_selectedCollection?.Name}'");
            }
        }

        public DataStore DataStore { get; }

        public IExceptionHandler ExceptionHandler { get; }

        /// <summary>
        /// Null until SetRootsFromModelProvider replaces the whole collection, which is why that
        /// method raises a notification for it.
        /// </summary>
        public ObservableCollection<CollectionViewModel> Roots { get; private set; }

        public virtual RootTagViewModel MyTags { get; private set; }

        public StrongCollectionViewModel<FilterViewModel> MyFilters { get; private set; }

        public RootInstrumentsViewModel MyInstruments { get; private set; }

        public RootReportTagViewModel MyReports { get; private set; }

	 public StrongCollectionViewModel<LocationViewModel> MyNetwork { get; private set; }

        public StrongCollectionViewModel<NetRouteViewModel> MyNetRoutes { get; private set; }

        public RootRouteViewModel MyRoutes { get; private set; }

        public StrongCollectionViewModel<ProtoFiberViewModel> MyFiberTypes { get; private set; }

        public RootProtoCableViewModel MyProtoCables { get; private set; }
		#endregion

        public CollectionsPanelViewModel(DataStore dataStore, IExceptionHandler exceptionHandler, IApplicationLogger applicationLogger)
        {
            _applicationLogger = applicationLogger;
            DataStore = dataStore;
            ExceptionHandler = exceptionHandler;
        }

        /// <summary>
        /// Gets file position in collection.
        /// </summary>
        public async Task<int> GetFilePositionInTag(CollectionViewModel collection, Guid fileId)
        {
            // A null collection, or one that can't compute positions, falls back to the position
            // in the root, using the files panel's current query settings.
            if (collection != null && collection.CanGetFilePosition)
            {
                return await collection.GetFilePosition(fileId);
            }

            return await DataStore.Current.GetFilePositionInRoot(fileId, IoC.Get<FilesPanelViewModel>().CreateFileQuerySettings());
        }

		#region Route

        public ApiRtuRouteConnection GetRtuRouteConnection(Guid routeId)
        {
            // RTUs with null Connections are skipped, and the first RTU that has a matching
            // connection wins. SingleOrDefault throws if one RTU holds two connections with the
            // same route id.
            return MyInstruments.Childs.OfType<RtuViewModel>().Where(rtu => rtu.Model.Connections != null)
                .Select(rtu => rtu.Model.Connections.SingleOrDefault(x => x.RouteId == routeId)).FirstOrDefault(conn => conn != null);
        }

        public RtuViewModel GetRtu(Guid routeId)
        {
            return GetConnectedRtu(MyInstruments.Childs.OfType<RtuViewModel>(), routeId);
        }

        /// <summary>
        /// Static, so it works over any RTU sequence; returns the first RTU with a connection to
        /// routeId, or null.
        /// </summary>
        public static RtuViewModel GetConnectedRtu(IEnumerable<RtuViewModel> rtus, Guid routeId)
        {
            return rtus.FirstOrDefault(rtu => rtu.Model.Connections != null && rtu.Model.Connections.Any(x => x.RouteId == routeId));
        }

        public RouteViewModel GetRoute(Guid routeId)
        {
            return DoGetRoute(MyRoutes.Childs, routeId);
		}

		/// <summary>
		/// Depth-first search in tree order: each child is tested, and a route collection is
		/// searched fully before the next sibling. A null child list yields null, which covers
		/// nodes without children.
		/// </summary>
		private static RouteViewModel DoGetRoute(IList<RouteOrCollectionViewModel> childs, Guid routeId)
		{
			if (childs == null)
			{
				return null;
			}

			foreach (var child in childs)
			{
				if (child is RouteViewModel && child.Id == routeId)
				{
					return (RouteViewModel)child;
				}

				if (child is RouteCollectionViewModel)
				{
                    var result = DoGetRoute(((RouteCollectionViewModel)child).Childs, routeId);
                    if (result != null)
                    {
                        return result;
                    }
				}
			}

			return null;
		}
		#endregion

		#region UI

        public void SetRootsFromModelProvider()
        {
            // This order, continued by the Add calls below, is the display order of the roots.
            // Called before LoadProject, the properties are still null and Roots would hold nulls.
            Roots = new ObservableCollection<CollectionViewModel>
            {
                MyTags,
                MyFilters,
                MyInstruments,
                MyReports,
                MyRoutes,
               
            };

            Roots.Add(MyNetwork);
            Roots.Add(MyNetRoutes);
            Roots.Add(MyFiberTypes);
            Roots.Add(MyProtoCables);

            NotifyOfPropertyChange(() => Roots);
        }

        public async Task SelectStartupCollection(bool onStart = false)
        {
            var filesPanelVm = IoC.Get<FilesPanelViewModel>();

            var myTags = filesPanelVm.CollectionsPanel.MyTags;

            // Outside startup the init parameters are ignored and the My collections root is
            // selected.
            if (!onStart)
            {
                myTags.IsSelected = true;

                return;
            }

            // new Guid below throws FormatException if these values are not valid GUID strings.
            var collectionId = App.InitParams["SelectedCollectionId"];
            var fileId = App.InitParams["SelectedFileId"];

            if (!string.IsNullOrEmpty(collectionId))
            {
                var selTagId = new Guid(collectionId);

                SelectAndExpandCollection(selTagId);

                if (!string.IsNullOrEmpty(fileId))
                {
                    // SelectedCollection is read straight after SelectAndExpandCollection marks
                    // the target collection as selected.
                    await filesPanelVm.SelectFileAsync(SelectedCollection, new Guid(fileId));
                }
            }
            else
            {
                myTags.IsSelected = true;

                if (!string.IsNullOrEmpty(fileId))
                {
                    await filesPanelVm.SelectFileAsync(myTags, new Guid(fileId));
                }
            }
        }

        public void SelectAndExpandCollection(Guid tagId)
        {
            // The predicate matches only the target, but the action also runs on each ancestor as
            // the recursion unwinds. For Roots > A > B with B as the target, B is selected, then A
            // and the root are expanded.
            CallActionRecursivelyWherePredicate(Roots, x => x.Id == tagId, x =>
            {
                if (x.Id != tagId)
                {
                    x.IsExpanded = true;
                }
                else
                {
                    x.IsSelected = true;
                }
            });
        }

        public CollectionViewModel FindRecursivelyInRoot(Predicate<CollectionViewModel> predicate)
        {
            return FindRecursively(Roots, predicate);
        }

        /// <summary>
        /// Every item at the current level is tested before any child list; after that each item's
        /// Children is searched in order and the first hit is returned. The cast avoids copying a
        /// sequence that is already a list.
        /// </summary>
        private CollectionViewModel FindRecursively(IEnumerable<CollectionViewModel> collection, Predicate<CollectionViewModel> predicate)
        {
            var list = collection as IList<CollectionViewModel> ?? collection.ToList();

            foreach (var item in list.Where(item => predicate(item)))
            {
                return item;
            }

            return list.Select(item => FindRecursively(item.Children, predicate)).FirstOrDefault(result => result != null);
        }

        public TagViewModel GetExistingTag(Guid tagId)
        {
            // Single throws InvalidOperationException if no tag, or more than one tag, has this
            // id.
            return GetAllTags().Single(x => x.Id == tagId);
        }

        #endregion UI

        #region Reports

        /// <summary>
        /// Files are added one at a time, each call awaited. Only the last added report is selected
        /// and its id returned; an empty list leaves vm null and throws.
        /// </summary>
        public async Task<Guid> AddReports(List<FiberizerShared.UploadFileModel> uploadFileModels)
        {
            ReportTagViewModel vm = null;
            var usedNames = MyReports.Childs.Select(x => x.Name).ToList();
            foreach (var file in uploadFileModels)
            {
                file.Name = NewCollectionNameAlgoritm.GenerateNewName(file.Name, usedNames, true);
                vm = OnAddReport(await DataStore.Current.AddReport(file));
            }

            if (vm != null)
            {
                vm.IsSelected = true;
                return vm.Id;
            }

            throw new InvalidOperationException();
        }

        public ReportTagViewModel OnAddReport(ApiReport apiReport)
        {
            var report = FiberizerWebMapper.Map<ApiReport, ReportTagViewModel>(apiReport);
            // AddSorted keeps the report children ordered by ReportNameComparer.
            MyReports.Childs.AddSorted(report, CollectionViewModel.ReportNameComparer);
            return report;
        }

        public async Task DeleteReport(Guid reportId)
        {
            // The single id is wrapped so the bulk removal path is reused. The store call comes
            // first, so if it throws, the tree stays unchanged.
            var ids = new List<Guid> { reportId };
            await DataStore.Current.RemoveReports(ids);
            OnDeleteReports(ids);
        }

        private void OnDeleteReport(Guid reportId)
        {
            // An id with no matching child is ignored.
            var reportVm = MyReports.Childs.SingleOrDefault(x => x.Id == reportId);
            if (reportVm != null)
            {
                MyReports.RemoveChild(reportVm);
            }
        }

        public void OnDeleteReports(List<Guid> reportIds)
        {
            foreach (var reportId in reportIds)
            {
                OnDeleteReport(reportId);
            }
        }

        public async Task RenameReport(ReportTagViewModel reportVm, string name)
        {
            // The tree is updated only after the store rename completes.
            await DataStore.Current.RenameReport(reportVm, name);
            OnRenameReport(reportVm.Id, name);
        }

        public void OnRenameReport(Guid reportId, string name)
        {
            var reportVm = MyReports.Childs.SingleOrDefault(x => x.Id == reportId);
            if (reportVm != null)
            {
                reportVm.Name = name;
                // A new name can change the sort order, so the item is moved to its sorted
                // position.
                MyReports.Childs.UpdatePosition(reportVm, CollectionViewModel.ReportNameComparer);
            }
        }
		#endregion

        #region Network

        public Guid AddNewLocation(Location location)
        {
            var locationVm = new LocationViewModel(location);
            locationVm.IsSelected = true; // After viewmodel is added, it should be selected
            MyNetwork.Childs.AddSorted(locationVm, CollectionViewModel.NameComparer);
            return location.Id;
		}

        #endregion Network

        #region Fibers

        public Guid AddNewProtoFiber(ApiFiberType protoFiber, bool newProtoFiberIsSelected = true)
        {
            var vm = new ProtoFiberViewModel(protoFiber);
            vm.IsSelected = newProtoFiberIsSelected; // After viewmodel is added, it should be selected
            MyFiberTypes.Childs.AddSorted(vm, CollectionViewModel.NameComparer);

            return protoFiber.Id;
		}

        public Guid AddNewProtoCable(ProtoCable protoCable)
        {
            var vm = new ProtoCableViewModel(protoCable);
            vm.IsSelected = true; // After viewmodel is added, it should be selected
            // Proto cables live in InternalChildCollections rather than Childs, which is also the
            // list LoadProject fills.
            MyProtoCables.InternalChildCollections.AddSorted(vm, CollectionViewModel.NameComparer);
            return protoCable.Id;
        }

        #endregion Fibers

        public List<TagViewModel> GetAllTags()
        {
            // Only roots that are StrongCollectionViewModel<TagViewModel> are walked; their
            // flattened descendants are then filtered to TagViewModel.
            return GetAllTags(Roots.OfType<StrongCollectionViewModel<TagViewModel>>());
        }

        public async Task<Guid> AddNewFilter(string name, FiberizerShared.Filter.FilterParameters parameters)
        {
            // The id comes from the data store, so the view model is built only after the store
            // has added the filter.
            var id = await DataStore.Current.AddFilter(name, parameters);

            var filterVm = new FilterViewModel
            {
                Name = name,
                Parameters = parameters,
                Id = id,
            };

            filterVm.IsSelected = true; // After viewmodel is added, it should be selected

            MyFilters.Childs.AddSorted(filterVm, CollectionViewModel.NameComparer);

            return filterVm.Id;
        }

        private static List<TagViewModel> GetAllTags(IEnumerable<CollectionViewModel> roots)
        {
            return CollectionViewModel.Flatten(roots).OfType<TagViewModel>().ToList();
        }

        /// <summary>
        /// Returns true once the predicate matches anywhere in the subtree. The action runs on the
        /// match and then on each ancestor while the call stack unwinds, and the search stops at
        /// the first match. A null collection returns false, which ends recursion at leaves.
        /// </summary>
        private static bool CallActionRecursivelyWherePredicate(IEnumerable<CollectionViewModel> collection, Predicate<CollectionViewModel> predicate, Action<CollectionViewModel> action)
        {
            if (collection == null)
            {
                return false;
            }

            foreach (var item in collection)
            {
                if (predicate(item))
                {
                    action(item);

                    return true;
                }

                if (CallActionRecursivelyWherePredicate(item.Children, predicate, action))
                {
                    action(item);

                    return true;
                }
            }

            return false;
        }

        public void Init()
        {
            _routeOps = IoC.Get<RouteOperations>();
            _collectionOps = IoC.Get<CollectionOperations>();
        }

        public async Task LoadProject(Guid projectId)
        {
            // The cloud connection is dropped before the new project id is set on the current
            // store.
            DataStore.Cloud.Disconnect();

            var dataStore = DataStore.Current;
            await dataStore.SetProjectId(projectId);

            var userCloudSettings = IoC.Get<UserCloudSettings>();

            _oxFileSystemWatcher?.Dispose();

            // Any store that is not a LocalDataStore counts as cloud.
            var isCloudDataStore = !(dataStore is LocalDataStore);
            _oxFileSystemWatcher = isCloudDataStore ? null : IoC.Get<IOxFileSystemWatcher>();
            if (_oxFileSystemWatcher != null)
            {
                await _oxFileSystemWatcher.SynchFirstTimeAndSubscribe();
            }

            // For a cloud store each of the four requests is awaited before the next one starts.
            // For a local store all four start at once and are awaited together further down, so
            // they run while the root nodes are built.
            var loadProjectBatchTask = dataStore.LoadProjectBatch(false);
            if (isCloudDataStore)
            {
                await loadProjectBatchTask;
            }

            var getFiltersTask = dataStore.GetFilters();
            if (isCloudDataStore)
            {
                await getFiltersTask;
            }

            var getInfrastructureTask = dataStore.GetInfrastructure();
            if (isCloudDataStore)
            {
                await getInfrastructureTask;
            }

            var getStandardComponentsTask = dataStore.GetStandardComponents();
            if (isCloudDataStore)
            {          
                await getStandardComponentsTask;
            }

            // Every root node is recreated on each load, replacing the previous ones. Roots itself
            // is not rebuilt here, so SetRootsFromModelProvider has to run afterwards.
            MyTags = new RootTagViewModel
            {
                Name = "IDS_My_collections",
                IsExpanded = true,
                IsLocalProject = !isCloudDataStore,
                FileSystemPath = ConfigurationManager.AppSettings["DataDirectory"]
            };

            MyFilters = new StrongCollectionViewModel<FilterViewModel>() { Name = "IDS_My_filters" };

            MyInstruments = new RootInstrumentsViewModel
            {
                Name = "IDS_My_instruments",
                IsExpanded = false,
            };

            MyReports = new RootReportTagViewModel
            {
                Name = "IDS_My_Reports",
            };

            MyRoutes = new RootRouteViewModel
            {
                Name = "IDS_My_Routes",
                IsExpanded = false,
                StartupVisibility = System.Windows.Visibility.Collapsed
            };

            MyNetwork = new StrongCollectionViewModel<LocationViewModel>
            {
                Name = "IDS_My_Network",
                StartupVisibility = System.Windows.Visibility.Collapsed
            };

            MyNetRoutes = new StrongCollectionViewModel<NetRouteViewModel>
            {
                Name = "IDS_My_NetRoutes",
                StartupVisibility = System.Windows.Visibility.Collapsed
            };

            MyFiberTypes = new StrongCollectionViewModel<ProtoFiberViewModel>
            {
                Name = "IDS_My_Fibers",
                StartupVisibility = System.Windows.Visibility.Collapsed
            };

            MyProtoCables = new RootProtoCableViewModel
			{
				Name = "IDS_My_ProtoCables",
                Filter = userCloudSettings.MyProtoCablesFilter,
				StartupVisibility = System.Windows.Visibility.Collapsed
            };

            if (!isCloudDataStore)
            {
                // After this point every task has completed in one branch or the other, so the
                // Result reads below don't block.
                await Task.WhenAll(loadProjectBatchTask, getFiltersTask, getInfrastructureTask, getStandardComponentsTask);
            }

            var projectBatch = loadProjectBatchTask.Result;

            // _collectionOps must be set by Init beforehand, or this throws
            // NullReferenceException.
            MyTags.Childs = _collectionOps.LoadCollections(projectBatch.RootCollections, null);
            MyFilters.Childs = ModelProvider.LoadFilters(getFiltersTask.Result);
            MyInstruments.Childs = ModelProvider.LoadInstruments(projectBatch.Otdrs, projectBatch.Rtus);
            var reports = ModelProvider.LoadReportModels(projectBatch.ReportCollections);
            MyReports.Childs = reports;

            // ToDictionary throws ArgumentException if two routes share an id.
            var routes = projectBatch.Routes.ToDictionary(x => x.Id, x => x);
            // Instruments are loaded first because route loading receives the RTU view models.
            MyRoutes.Childs = _routeOps.LoadRoutes(routes, projectBatch.RouteRoot.Children, projectBatch.RouteRoot.Routes, MyInstruments.Childs.OfType<RtuViewModel>().ToList());

            var infrastructure = getInfrastructureTask.Result;
            // The infrastructure provider is initialized before the location and net route view
            // models are built from the same graph.
            IoC.Get<InfrastructureProvider>().Initialize(infrastructure);

            MyNetwork.Childs = ModelProvider.LoadLocationViewModels(infrastructure.Graph);
            MyNetRoutes.Childs = ModelProvider.LoadNetRouteViewModels(infrastructure.Graph.NetRoutes);

            // Cables and modules are merged into one sequence for the proto cable root.
            MyProtoCables.InternalChildCollections = ModelProvider.LoadProtoCableViewModels(infrastructure.Prototypes.ProtoCables.Values.Concat(infrastructure.Prototypes.ProtoModules.Values));

            var fiberTypes = infrastructure.Prototypes.FiberTypes.Values.ToList();
            MyFiberTypes.Childs = ModelProvider.LoadProtoFiberViewModels(fiberTypes);

            SchemeViewModelProvider.StandardConnectors = getStandardComponentsTask.Result;

            // Runs last, after the fiber type view models have been loaded.
            StandardFibersHelper.UpdateStandardFiberTypesFromProtoFibers();
        }
    }
}
