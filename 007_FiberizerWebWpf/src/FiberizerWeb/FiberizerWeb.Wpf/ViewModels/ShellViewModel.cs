/*
 * Acts as the main window's view model and connects the side panels, the document view models and
 * the right panel. The constructor only stores the injected panels and services and builds one map
 * view model. Init must then be awaited: it subscribes to selection and property changes, routes
 * the chosen collection either to the files panel or to a right-panel view, and throttles
 * checked-file changes before re-raising command availability. Per-document observers are
 * retargeted whenever the files panel swaps a document, so the editing state stays current. Only
 * after that does Init wait for startup preparations and load data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using FiberizerWeb.AbstractUi.Document;
using Caliburn.Micro;
using FiberizerReport;
using FiberizerShared;
using FiberizerWeb.Abstract;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.DocumentManagement.Documents.VScout;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Map.C1MultiScaleTileSources;
using FiberizerWeb.Shared.ViewModels.Settings;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Api;
using FiberizerWeb.ViewModels.Filter;
using FiberizerWeb.ViewModels.UIOps;
using Fiberizer.Common;
using FiberizerApi.Shared.Models;
using Brasazo.SharedCommons.Mvvm;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;

namespace FiberizerWeb.ViewModels
{
	public partial class ShellViewModel : Screen, IShell
	{
		private readonly InfrastructureProvider _infrastructureProvider;
		private readonly CollectionOperations _collectionOps;
		private readonly SettingsViewModel _settingsVm;
		private readonly IApplicationLogger _applicationLogger;

		private bool _isGeneratingReport;

		/// <summary>
		/// Buffer size 1 keeps only the latest checked-items string, so a subscriber attached later
		/// still receives the most recent value.
		/// </summary>
		private readonly ReplaySubject<string> _checkedGroupItemsSubject = new ReplaySubject<string>(1);

		/// <summary>
		/// Read only in the selected-collection handler; while false, changing the collection keeps
		/// the current file selection and any overlapping right panel open.
		/// </summary>
		private bool _allowRightPanelRefresh;
		public Size SizeRightPanel { get; set; }
		public DataStore DataStore { get; }
		public FilesPanelViewModel FilesPanel { get; }
		public CollectionsPanelViewModel CollectionsPanel { get; }
		public FilterPanelViewModel FilterPanel { get; }
		public ProtoCablesPanelViewModel ProtoCablesPanel { get; }
		public RightPanelManagerViewModel RightPanelManagerViewModel { get; }
		public ProjectToolbarViewModel ProjectToolbarViewModel { get; }
		public IExceptionHandler ExceptionHandler { get; }
		public IMessageBoxService MessageBoxService { get; }
		public IWindowManager WindowManager { get; }
		public IBusyIndicator BusyIndicator { get; }
		public UserCloudSettings UserCloudSettings { get; }
		public IFullSizeManager FullSizeManager { get; }

		private readonly MapViewModel _mapViewModel;

		private IDisposable _checkedGroupItemsSubscription;

		/// <summary>
		/// Holds composite observers that have no dedicated field, keeping them referenced by the
		/// shell for its lifetime.
		/// </summary>
		private readonly List<object> _trackers = new List<object>();
		private CompositionObserver<FilesPanelViewModel> _checkFilesTracker;
		/// <summary>
		/// Each of these observers is created in Init against the current child view model and
		/// later repointed through its Value property.
		/// </summary>
		private CompositionObserver<DocumentViewModel> _documentTracker;
		private CompositionObserver<SchemeEditor.ViewModels.SchemeViewModel> _schemeTracker;
		private CompositionObserver<ReportViewModel> _reportTracker;
		private CompositionObserver<OpticalTesterViewModelBase> _opticalTesterTracker;
		private CompositionObserver<LinkMapViewModelBase> _linkMapTracker;

		private CompositionObserver<ProjectToolbarViewModel> _projectObserver;
		private CollectionTracker<ProtoCableViewModel> _protoCableTracker;

		/// <summary>
		/// Cancelled in NotifyCan before the report availability check is run again.
		/// </summary>
		private CancellationTokenSource _ctsForCanGenerateReport;

		private ObservableCollection<ApiProjectViewModel> _cloudProjects;
		private ApiCopy _copy;
		private bool _canGenerateReport;
		private bool _isVisibleInternalProperties;

		public ShellViewModel(DataStore dataStore, FilesPanelViewModel filesPanel,
			CollectionsPanelViewModel collectionsPanel, FilterPanelViewModel filterPanel,
			ProtoCablesPanelViewModel protoCablesPanel,
			RightPanelManagerViewModel rightPanelManagerViewModel, ProjectToolbarViewModel projectToolbarViewModel,
			IExceptionHandler exceptionHandler,
			IMessageBoxService messageBoxService, IWindowManager windowManager,
			IBusyIndicator busyIndicator, UserCloudSettings userCloudSettings,
			IFullSizeManager fullSizeManager, InfrastructureProvider infrastructureProvider,
			CollectionOperations collectionOperations, SettingsViewModel settingsViewModel,
			IApplicationLogger applicationLogger)
		{
			DisplayName = "Fiberizer Desktop Plus";
			DataStore = dataStore;
			FilesPanel = filesPanel;
			CollectionsPanel = collectionsPanel;
			FilterPanel = filterPanel;
			FilesPanel = filesPanel;
		    ProtoCablesPanel = protoCablesPanel;
			RightPanelManagerViewModel = rightPanelManagerViewModel;
			ProjectToolbarViewModel = projectToolbarViewModel;
			ExceptionHandler = exceptionHandler;
			MessageBoxService = messageBoxService;
			WindowManager = windowManager;
			BusyIndicator = busyIndicator;
			UserCloudSettings = userCloudSettings;
			FullSizeManager = fullSizeManager;
			_infrastructureProvider = infrastructureProvider;
			_collectionOps = collectionOperations;
			_settingsVm = settingsViewModel;
			_applicationLogger = applicationLogger;
            // Created once and reused; its location, cable and route collections are replaced each
            // time the locations collection is selected.
            _mapViewModel = new MapViewModel
			{
				SelectedMapSource = new ExternalOsmSource(),
				MapZoom = 1.3,
				Center = new Point(-8, 21)
			};
		}

		public void AddFilter()
		{
			FilterPanel.ShowNew();
		}

		public void EditSelectedFilter()
		{
			FilterPanel.ShowEditSelected();
		}

		/// <summary>
		/// True when any of the five current child view models reports editing; a null child counts
		/// as not editing, and the scheme contributes IsEditable rather than IsEditing.
		/// </summary>
		public bool IsEditing =>
			(FilesPanel.SchemeViewModel?.IsEditable ?? false) ||
			(FilesPanel.ReportViewModel?.IsEditing ?? false) ||
			(FilesPanel.OpticalTesterViewModel?.IsEditing ?? false) ||
			(FilesPanel.LinkMapViewModel?.IsEditing ?? false) ||
			(FilesPanel.DocumentViewModel?.IsEditing ?? false);

		public async Task Init()
		{
			// The collections panel is initialised before its SelectedCollection is observed, so
			// the handler below sees an initialised panel.
			CollectionsPanel.Init();
			
			_trackers.Add(CollectionsPanel.TrackProp().RegisterHandler(p => p.SelectedCollection, p =>
			{
				if (_allowRightPanelRefresh)
				{
					FilesPanel.ClearSelection();
					RightPanelManagerViewModel.CloseIfOpenOverlapRightPanel();
				}

				NotifyOfPropertyChange(() => CanPaste);
				// Collections that show files feed the files panel and pick the right panel by
				// concrete type; route collections and root routes refresh their routes before
				// they are shown, and an instrument is put into edit mode.
				if (CollectionViewModelShowFiles(p.SelectedCollection))
				{
					FilesPanel.SelectedCollection = p.SelectedCollection;
					if (p.SelectedCollection is RouteViewModel)
						RightPanelManagerViewModel.SetRightPanel((RouteViewModel)p.SelectedCollection);
					else if (p.SelectedCollection is RouteCollectionViewModel)
					{
						var rcVM = (RouteCollectionViewModel)p.SelectedCollection;
						rcVM.UpdateRoutes();
						RightPanelManagerViewModel.SetRightPanel(rcVM);
					}
					else if (p.SelectedCollection is RootRouteViewModel)
					{
						var rcVM = (RootRouteViewModel)p.SelectedCollection;
						rcVM.UpdateRoutes();
						RightPanelManagerViewModel.SetRightPanel(rcVM);
					}
					(p.SelectedCollection as InstrumentViewModel)?.Edit();
				}
				else
				{
					// Any other collection empties the files panel, and only the locations
					// collection switches the right panel to the map, rebuilt from current data
					// each time.
					FilesPanel.SelectedCollection = null;
					if (p.SelectedCollection is StrongCollectionViewModel<LocationViewModel>)
					{
						_mapViewModel.LocationsOnMap = new ObservableCollection<LocationOnMapViewModel>(GetLocationsOnMap());
						_mapViewModel.CablesOnMap = new ObservableCollection<CableOnMapViewModel>(GetCablesOnMap());
						_mapViewModel.RoutesOnMap = new ObservableCollection<RouteOnMapViewModel>(GetRoutesOnMap());
						RightPanelManagerViewModel.SetRightPanel(_mapViewModel);
					}
				}
			}));

			_checkFilesTracker =
				FilesPanel.TrackProp().RegisterHandler(p => p.CheckedGroupItemsStr, p =>
				{
					// Pushes the value into the subject instead of notifying directly, so bursts
					// of check changes are coalesced by the throttle below.
					_checkedGroupItemsSubject.OnNext(p.CheckedGroupItemsStr);
				});

			// Throttle emits only after 0.1 s without a new value, for example checking 20 files
			// within that window raises NotifyCan once; Throttle emits off the UI thread, so
			// ObserveOnDispatcher returns to the dispatcher before property notifications.
			_checkedGroupItemsSubscription = _checkedGroupItemsSubject.Throttle(TimeSpan.FromSeconds(0.1)).ObserveOnDispatcher().Subscribe(_ =>
			{
				NotifyCan();
			});

			// Each editing observer recomputes editing mode when its watched flag changes; the
			// scheme watches IsReadOnly instead of IsEditing.
			_documentTracker = FilesPanel.DocumentViewModel.TrackProp().RegisterHandler(p => p.IsEditing, t =>
			{
				UpdateEditingMode();
			});

			_schemeTracker = FilesPanel.SchemeViewModel.TrackProp().RegisterHandler(p => p.IsReadOnly, p =>
			{
				UpdateEditingMode();
			});

			_reportTracker = FilesPanel.ReportViewModel.TrackProp().RegisterHandler(p => p.IsEditing, p =>
			{
				UpdateEditingMode();
			});

			_opticalTesterTracker = FilesPanel.OpticalTesterViewModel.TrackProp().RegisterHandler(p => p.IsEditing, p =>
			{
				UpdateEditingMode();
			});

			_linkMapTracker = FilesPanel.LinkMapViewModel.TrackProp().RegisterHandler(p => p.IsEditing, p =>
			{
				UpdateEditingMode();
			});

			// When the files panel replaces a document, scheme, report, tester or link map view
			// model, the matching observer is repointed so the editing handlers follow the new
			// instance.
			_trackers.Add(FilesPanel.TrackProp()
				.RegisterHandler(p => p.DocumentViewModel, p => { _documentTracker.Value = p.DocumentViewModel; })
				.RegisterHandler(p => p.SchemeViewModel, p => { _schemeTracker.Value = p.SchemeViewModel; })
				.RegisterHandler(p => p.ReportViewModel, p => { _reportTracker.Value = p.ReportViewModel; })
				.RegisterHandler(p => p.OpticalTesterViewModel, p => { _opticalTesterTracker.Value = p.OpticalTesterViewModel; })
				.RegisterHandler(p => p.LinkMapViewModel, p => { _linkMapTracker.Value = p.LinkMapViewModel; })
				.RegisterHandler(p => p.ReferenceTrace, p => { NotifyOfPropertyChange(() => CanTemplateFiles); })
				.RegisterHandler(p => p.SelectedFile, p =>
				{
					// Resolved from the IoC container on every selection change and run against
					// the current optical tester view model.
					Caliburn.Micro.IoC.Get<ChangedOltsFileHandler>()
						.Run(p.OpticalTesterViewModel);
					this.NotifyOfPropertyChange("CanMoveFile");
				}));

			// Clears the right panel before data loading starts.
			RightPanelManagerViewModel.SetRightPanel(null);

			await MakeSureStartupCompletedAndLoadProject();
		}

		private async Task MakeSureStartupCompletedAndLoadProject()
		{
			// Startup preparations are awaited only if still pending, under the Configuring busy
			// state via the exception handler; the file synchroniser then gets the DataDirectory
			// app setting, and InitAsync runs only after both.
			if (!StartPreparations.Task.IsCompleted)
			{
				await ExceptionHandler.RunSafely(BusyIndicatorState.Configuring, async () => { await StartPreparations.Task; }, false);
			}
			OxFileSyncronizer.Init(ConfigurationManager.AppSettings["DataDirectory"]);
			await InitAsync();
		}

		/// <summary>
		/// Raises change notifications for every Can property so bound commands re-query their
		/// availability.
		/// </summary>
		private void NotifyCan()
		{
			NotifyOfPropertyChange(() => CanMoveFile);
			NotifyOfPropertyChange(() => CanCopyFiles);
			NotifyOfPropertyChange(() => CanPaste);
			NotifyOfPropertyChange(() => CanDownloadFile);
			NotifyOfPropertyChange(() => CanCompareManyPreview);
			NotifyOfPropertyChange(() => CanCreateCompareMany);
			NotifyOfPropertyChange(() => CanAnalyzeFiles);
			NotifyOfPropertyChange(() => CanTemplateFiles);
			NotifyOfPropertyChange(() => CanShowOnMap);
			NotifyOfPropertyChange(() => CanCreateLinkMap);
			NotifyOfPropertyChange(() => CanGenerateBidir);
			NotifyOfPropertyChange(() => CanCreateBidirLinks);
			NotifyOfPropertyChange(() => CanRemoveFiles);
			NotifyOfPropertyChange(() => CanEditOtdrFiles);
			// The current report check's token source is cancelled, unless already cancelled,
			// before UpdateCanGenerateReport starts again.
			if(_ctsForCanGenerateReport != null && !_ctsForCanGenerateReport.IsCancellationRequested)
				_ctsForCanGenerateReport.Cancel();
			UpdateCanGenerateReport();
		}

		private IEnumerable<LocationOnMapViewModel> GetLocationsOnMap()
		{
			// Only network children that have a geo point are projected; the query is lazy and is
			// materialised by the ObservableCollection constructor.
			return CollectionsPanel.MyNetwork.Childs.Where(location => location.Location.GeoPoint.HasValue)
				.Select(location => new LocationOnMapViewModel
				{
					Name = location.Location.DisplayName,
					GeoPoint = location.Location.GeoPoint.Value.ToPoint()
				}.SetAlertedLocation(location));
		}

		private IEnumerable<CableOnMapViewModel> GetCablesOnMap()
		{
			var graph = _infrastructureProvider.Infrastructure.Graph;
			var cableDictionary = graph.Cables;

			// Pairs every located location with each cable id it lists, then groups by cable id.
			return graph.Locations.Values.Where(location => location.GeoPoint.HasValue)
				.SelectMany(location => location.Cables.Select(cableId => new {
					Location = location,
					Cable = cableDictionary[cableId]
				}))
				.GroupBy(tuple => tuple.Cable.Id)
				.Where(group => group.Count() == 2).Select(group =>

					new CableOnMapViewModel
					{
						Name = group.First().Cable.Name,
						GeoPoints = group.Select(tuple => tuple.Location.GeoPoint.Value.ToPoint()).ToArray()
					});
		}
	}
}
