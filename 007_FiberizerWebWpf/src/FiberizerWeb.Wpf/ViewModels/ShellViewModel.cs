/*
 * Builds map polylines from the infrastructure graph, drives project loading and cloud connection,
 * and runs the shell's add and edit commands. InitAsync loads the local project directly, then
 * hands later changes of ProjectToolbarViewModel.SelectedProject to an observer that loads either
 * a cloud or a local project and falls back to the local project on failure. The add commands
 * follow one pattern: propose a unique name or open an overlap panel, and return on cancel. They
 * then persist through DataStore inside ExceptionHandler.RunSafelySave and select the result in
 * CollectionsPanel. Net routes are converted between the graph's NetRoute and the API's
 * ApiNetRoute in both directions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using AutoMapper;
using Caliburn.Micro;
using C1.WPF.PdfViewer;
using FiberizerApi.Shared;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerWeb.Abstract;
using FiberizerWeb.AbstractUi.Document;
using FiberizerWeb.DocumentManagement.Documents;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Shared.ViewModels.Settings;
using FiberizerWeb.Tasks;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels.Api;
using FiberizerWeb.ViewModels.Dialogs;
using FiberizerWeb.ViewModels.Files;
using FiberizerWeb.ViewModels.Filter;
using FiberizerWeb.ViewModels.RightPanel;
using FiberizerWeb.ViewModels.UIOps;
using InventoryProj.Common.PCL.Models.Portable;
using InventoryProj.Common.PCL.Utils;
using Languages;
using Newtonsoft.Json;
using Brasazo.OtdrDataFormat.SorSerialization;
using Brasazo.SharedCommons.Mvvm;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using SchemeEditor.Infrastucture;
using SchemeEditor.ViewModels;
using Fiberizer.Common;
using Fiber = FiberizerWeb.FiberizerWebDataOperationsService.Fiber;
using FileType = FiberizerApi.DAL.Models.FileType.FileType;
using Form = System.Windows.Forms.Form;

namespace FiberizerWeb.ViewModels
{
    public partial class ShellViewModel : Screen, IShell
    {
        /// <summary>
        /// For each net route, walks its cables in order, starting at the location in
        /// route.EndLocations[0]. Each cable's far end becomes the next point, so with cables [A,
        /// B], A joining L1–L2 and B joining L2–L3, the points are [L1, L2, L3].
        /// </summary>
        private IEnumerable<RouteOnMapViewModel> GetRoutesOnMap()
        {
            // The query below is deferred, so the graph is read when the caller enumerates the
            // result, not when this method returns.
            Graph graph = _infrastructureProvider.Infrastructure.Graph;
            Dictionary<Guid, Cable> cableDictionary = graph.Cables;
            Dictionary<Guid, Location> locationDictionary = graph.Locations;

            // Points are filtered for HasValue only after the whole walk, so a location without
            // coordinates still serves as a step in the chain but adds no point.
            return
                from route in graph.NetRoutes
                let extendedCables =
                    from cableId in route.Cables.Select(Guid.Parse)
                    select new
                    {
                        // The dictionary indexer throws KeyNotFoundException for a cable id that
                        // is absent from the graph, and Guid.Parse throws on a malformed id.
                        Cable = cableDictionary[cableId],
                        CableEnds = (from location in locationDictionary.Values
                                     where location.Cables.Contains(cableId)
                                     select location).Take(2).ToArray()
                    }
                let endLocation = locationDictionary[route.EndLocations[0]]
                let geoPoints =
                    extendedCables.Aggregate(
                        new {Location = endLocation, GeoPoints = new[] {endLocation.GeoPoint}},
                        (prevState, extendedCable) =>
                        {
                            // Single requires exactly one end to differ from the current location.
                            // A cable that does not touch it, a route whose cables are out of path
                            // order, or a cable with a single found end throws
                            // InvalidOperationException.
                            var nextEnd = extendedCable.CableEnds.Single(it => it.Id != prevState.Location.Id);
                            return new
                            {
                                Location = nextEnd,
                                GeoPoints = prevState.GeoPoints.Concat(new[] {nextEnd.GeoPoint}).ToArray()
                            };
                        }).GeoPoints.Where((PortablePoint? geoPoint) => geoPoint.HasValue)
                    .Select((PortablePoint? geoPoint) => geoPoint.Value.ToPoint())
                select new RouteOnMapViewModel {Name = route.Name, GeoPoints = geoPoints.ToArray()};
        }

        /// <summary>
        /// Registers the project observer first and then loads the local project and tries the
        /// cloud connection under the Loading busy state.
        /// </summary>
        private async Task InitAsync()
        {
            // The first notification the handler receives is skipped, because the startup load is
            // done directly at the end of this method.
            var onStart = true;
            _projectObserver = CompositionObserver.TrackProp(ProjectToolbarViewModel)
                .RegisterHandler(x => x.SelectedProject, async x =>
                {
                    if (onStart)
                    {
                        onStart = false;
                        return;
                    }

                    // Any exception from a load is caught inside the callback and leads to the
                    // fallback. Because of this, a failed cloud or local load switches to the
                    // local project instead of only being reported.
                    await ExceptionHandler.RunSafely(BusyIndicatorState.Loading, async () =>
                    {
                        try
                        {
                            if (!x.SelectedProject.IsLocalProject)
                            {
                                // For a cloud project, the project is loaded first, then a cloud
                                // connection is attempted, and finally the cloud project list is
                                // refreshed in its own RunSafely call.
                                await new CloudOperations(_infrastructureProvider, DataStore, ExceptionHandler,
                                        CollectionsPanel).ProjectLoad();
                                await TryConnectToCloud();
                                await ExceptionHandler.RunSafely(BusyIndicatorState.Loading, LoadCloudProjects, false);
                            }
                            else
                            {
                                await new LocalOperations(_infrastructureProvider, DataStore, ExceptionHandler,
                                        CollectionsPanel, ProjectToolbarViewModel)
                                    .ProjectLoad();
                                await TryConnectToCloud();
                            }
                        }                        
                        catch (Exception e)
                        {
                            // Selecting the local project changes SelectedProject again, which
                            // sends control back through this observer to load it.
                            LogProjectLoadExceptionAndSwitchToDefaultProject(e);
                        }
                    }, false);
                });

            await ExceptionHandler.RunSafely(BusyIndicatorState.Loading, async () =>
            {
                await new LocalOperations(_infrastructureProvider, DataStore, ExceptionHandler, CollectionsPanel,
                        ProjectToolbarViewModel)
                    .ProjectLoad();
                await TryConnectToCloud();
            }, false);
            // Runs only after the startup load and connection attempt have finished.
            NotifyCan();
        }

        /// <summary>
        /// The fallback selection is queued on the dispatcher instead of being set inline, so it
        /// happens after the failing handler has returned.
        /// </summary>
        private void LogProjectLoadExceptionAndSwitchToDefaultProject(Exception e)
        {
            _applicationLogger.Error(e, "Exception during project load");
            _applicationLogger.Information("Fall back to default project");
            App.Current.DispatcherBeginInvoke(
                () => ProjectToolbarViewModel.SelectedProject = ProjectToolbarViewModel.LocalProject);
        }

        /// <summary>
        /// Запускается после загрузки локального проекта
        /// </summary>
        public async Task TryConnectToCloud()
        {
            // Connects only when both the stored email and password are non-empty; otherwise it
            // does nothing.
            var settings = IoC.Get<LorvarelSettings>();
            if (!settings.Email.IsNullOrEmpty() && !settings.Password.IsNullOrEmpty())
            {
                await _settingsVm.FcSettings.TryConnect(settings.Email, settings.Password);
            }
        }

        /// <summary>
        /// Метод нужен при отключении от облака
        /// </summary>
        public void ResetCloudProjects()
        {
            // Disconnects before switching the selection to the local project, then clears both
            // the cached list and the toolbar list. After this, _cloudProjects is null until
            // LoadCloudProjects runs again.
            DataStore.Cloud.Disconnect();
            ProjectToolbarViewModel.SelectedProject = ProjectToolbarViewModel.LocalProject;
            _cloudProjects = null;
            ProjectToolbarViewModel.CloudProjects = null;
        }

        public void ToggleFullSize()
        {
            // Requires three things: the right panel supports full size, its manager is enabled,
            // and no overlap panel is open. The flag toggled is the shell's own FullSizeManager,
            // not the panel's.
            if (RightPanelManagerViewModel.RightPanelViewModel is ISupportFullSize sup &&
                sup.FullSizeManager.IsEnabled &&
                RightPanelManagerViewModel.OverlapRightPanelViewModel == null)
            {
                FullSizeManager.IsFullSized = !FullSizeManager.IsFullSized;
            }
        }

        public async Task ToggleEditMode()
        {
            // Ignored while editing is disabled or an overlap panel covers the right panel;
            // otherwise it closes edit mode if open (awaited) or opens it.
            if (RightPanelManagerViewModel.RightPanelViewModel is EditingViewModel editingViewModel &&
                editingViewModel.DisableEditing == false &&
                RightPanelManagerViewModel.OverlapRightPanelViewModel == null)
            {
                if (editingViewModel.IsEditing)
                {
                    await editingViewModel.CloseEditMode();
                }
                else
                {
                    editingViewModel.OpenEditMode();
                }
            }
        }

        public async Task SaveEditMode()
        {
            // Saves only a right panel that is currently editing and not covered by an overlap
            // panel.
            if (RightPanelManagerViewModel.RightPanelViewModel is EditingViewModel editingViewModel &&
                editingViewModel.IsEditing &&
                RightPanelManagerViewModel.OverlapRightPanelViewModel == null)
            {
                await editingViewModel.Save();
            }
        }

        /// <summary>
        /// Each mapped project gets SetMeProperty before the collection is built. The same
        /// collection instance is then assigned to both the toolbar and _cloudProjects, so both
        /// refer to one list.
        /// </summary>
        public async Task LoadCloudProjects()
        {
            var projects = await DataStore.Cloud.GetProjects();
            var projectViewModels = FiberizerWebMapper.Map<List<ApiProjectViewModel>>(projects);

            foreach (var apiProjectViewModel in projectViewModels)
            {
                DataStore.Cloud.SetMeProperty(apiProjectViewModel);
            }

            var cloudProjects = new ObservableCollection<ApiProjectViewModel>(projectViewModels);
            ProjectToolbarViewModel.CloudProjects = cloudProjects;
            _cloudProjects = cloudProjects;
        }

        void ReloadProject()
        {
            // Re-raises the SelectedProject notification without changing the selection.
            ProjectToolbarViewModel.NotifySelectedProject();
        }

        void SelectDefaultCloudProject()
        {
            // Sets the selection to null when no project is marked default, and throws if more
            // than one is. It also needs CloudProjects to be loaded.
            ProjectToolbarViewModel.SelectedProject =
                ProjectToolbarViewModel.CloudProjects.SingleOrDefault(x => x.IsDefault);
        }

        private void SelectProject(Guid projectId)
        {
            // Sets the selection to null if no cloud project has this id.
            ProjectToolbarViewModel.SelectedProject =
                ProjectToolbarViewModel.CloudProjects.SingleOrDefault(x => x.Id == projectId);
        }

        /// <summary>
        /// Looks in _cloudProjects, not the toolbar list. It returns false and leaves the selection
        /// unchanged when there is no saved id or the saved id is not in the list.
        /// </summary>
        private bool SelectLastProject()
        {
            if (UserCloudSettings.LastProjectId != null)
            {
                var lastProject = _cloudProjects.SingleOrDefault(x => x.Id == UserCloudSettings.LastProjectId.Value);
                if (lastProject != null)
                {
                    ProjectToolbarViewModel.SelectedProject = lastProject;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false for route, location and proto fiber collections and for single items of
        /// those kinds; any other collection shows files.
        /// </summary>
        private static bool CollectionViewModelShowFiles(CollectionViewModel collectionViewModel)
        {
            return !(new Func<CollectionViewModel, bool>[]
                {
                    x => x is StrongCollectionViewModel<NetRouteViewModel>,
                    x => x is StrongCollectionViewModel<LocationViewModel>,
                    x => x is StrongCollectionViewModel<ProtoFiberViewModel>,
                    x => x is LocationViewModel,
                    x => x is ClosureViewModel,
                    x => x is OdfViewModel,
                    x => x is NetRouteViewModel,
                    x => x is ProtoFiberViewModel
                })
                .Any(x => x(collectionViewModel));
        }

        /// <summary>
        /// Only raises the change notification for IsEditing, so bindings re-read it.
        /// </summary>
        private void UpdateEditingMode()
        {
            NotifyOfPropertyChange(() => IsEditing);
        }

        /// <summary>
        /// Guid.Empty marks a filter that has not been stored yet, so it is added through the
        /// naming dialog; an existing filter saves itself.
        /// </summary>
        public System.Threading.Tasks.Task<bool> SaveFilter(FilterViewModel filter)
        {
            if (filter.Id == Guid.Empty)
            {
                return AddFilter(filter);
            }

            return filter.SaveFilter();
        }

        /// <summary>
        /// Returns false when the dialog is cancelled. isSaved becomes true only as the last step
        /// of the callback, after AddNewFilter and the selection both completed.
        /// </summary>
        private async Task<bool> AddFilter(FilterViewModel filter)
        {
            var isSaved = false;
            // The same name list drives both the proposed default name and the duplicate-name
            // rule, so the proposal always passes that rule.
            var alreadyUsedFilterNames = GetAlreadyUsedFilterNames();
            var newFilterDialogViewModel = new NewDialogViewModel(Strings.IDS_New_filter_search)
            {
                Name = NewCollectionNameAlgoritm.GenerateNewName(Strings.IDS_ProposeFilterName, alreadyUsedFilterNames)
            }.AddNameValidationRule(new NameAlreadyUsedRule(alreadyUsedFilterNames));

            await WindowManager.ShowDialogAsync(newFilterDialogViewModel);

            if (newFilterDialogViewModel.IsOkPressed == false)
                return isSaved;

            await ExceptionHandler.RunSafelySave(async () =>
            {
                var filterId = await CollectionsPanel.AddNewFilter(newFilterDialogViewModel.Name, filter.Parameters);
                CollectionsPanel.SelectAndExpandCollection(filterId);

                isSaved = true;
            });
            return isSaved;
        }

        /// <summary>
        /// Flattens every filter collection under the panel roots, so names are unique across the
        /// whole tree, not just one level.
        /// </summary>
        public List<string> GetAlreadyUsedFilterNames() => CollectionViewModel
            .Flatten(CollectionsPanel.Roots.OfType<StrongCollectionViewModel<FilterViewModel>>()).Select(x => x.Name)
            .ToList();

        public async Task AddTag()
        {
            await _collectionOps.AddCollection();
        }

        /// <summary>
        /// Matches names case-insensitively and only among direct TagViewModel children of the
        /// given root; returns null when none matches.
        /// </summary>
        public TagViewModel FindCollectionOnCurrentLevel(string name, Guid rootCollectionId)
        {
            return CollectionsPanel.GetExistingTag(rootCollectionId).Children.OfType<TagViewModel>()
                .FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public async Task AddReport()
        {
            var fileInfos = OpenFileDialogsEx.OpenReport();

            // A null result from the open dialog means the user cancelled.
            if (fileInfos == null)
            {
                return;
            }

            List<UploadFileModel> uploadFilesValidated;
            try
            {
                UploadFilesValidator validator = new UploadFilesValidator(fileInfos.ToList());
                // The validator shows its own errors; a null result means nothing is left to
                // upload.
                uploadFilesValidated = validator.ValidateAndShowErrors(MessageBoxService);
            }
            catch (Exception e)
            {
                // Validation exceptions are logged and shown to the user, and the command ends
                // without uploading.
                _applicationLogger.Error(e, "Error uploading report");
                await MessageBoxService.ShowError(e.Message, Strings.IDS_Error);
                return;
            }

            if (uploadFilesValidated == null)
                return;

            await ExceptionHandler.RunSafelySave(async () =>
            {
                Guid id = await CollectionsPanel.AddReports(uploadFilesValidated);
                CollectionsPanel.SelectAndExpandCollection(id);
            });
        }

        public async Task AddOtdr()
        {
            // OtdrRtuOperations is resolved from IoC on each call.
            await IoC.Get<OtdrRtuOperations>().AddOtdr();
        }

        public async Task AddRtu()
        {
            await IoC.Get<OtdrRtuOperations>().AddRtu();
        }

        public async Task AddNetworkScheme()
        {
            // selectedTag is null when the selected collection is not a tag, and its null id is
            // then passed to the store calls.
            var selectedTag = CollectionsPanel.SelectedCollection as TagViewModel;
            // Existing .oxscheme names in the target tag feed both the proposed name and the
            // duplicate rule.
            var presents =
                await DataStore.Current.GetFileNamesWithExtension(selectedTag?.Id, "oxscheme");

            var newNetworkSchemeDialogViewModel =
                new NewDialogViewModel(Strings.IDS_Create_network_scheme)
                {
                    Name = NewCollectionNameAlgoritm.GenerateNewName(Strings.IDS_ProposeNetworkSchemeName, presents)
                }
                    .AddNameValidationRule(
                        new NameProhibitedSymbolRule(),
                        new NameProhibitedOnWindowsRule(),
                        new NameAlreadyUsedRule(presents))
                    .Initialize();
            await WindowManager.ShowDialogAsync(newNetworkSchemeDialogViewModel);

            if (newNetworkSchemeDialogViewModel.IsOkPressed)
            {
                await ExceptionHandler.RunSafelySave(async () =>
                {
                    // Standard fiber types are refreshed from proto fibers before the new scheme
                    // is created.
                    StandardFibersHelper.UpdateStandardFiberTypesFromProtoFibers();

                    var schemeViewModel = SchemeViewModelProvider.CreateTestScheme();
                    schemeViewModel.Name = newNetworkSchemeDialogViewModel.Name;

                    var file = new UploadFileModel
                    {
                        Name = newNetworkSchemeDialogViewModel.Name,
                        ZippedData = ZipUtility.Zip(SchemeViewModelProvider.ToXmlBytes(schemeViewModel))
                    };

                    file.SetExtension(FileType.NetworkScheme);

                    var resultAdd = await DivideAndUploadFiles(selectedTag?.Id, new List<UploadFileModel> {file});

                    await SelectFileInTag(selectedTag, resultAdd.Item1);
                    // Set after the file is selected, so the files panel opens the new scheme for
                    // editing once it loads.
                    FilesPanel.ShouldEditSchemeViewModelOnLoaded = true;
                });
            }
        }

        public async Task AddLinkMap()
        {
            var selectedTag = CollectionsPanel.SelectedCollection as TagViewModel;
            // Same flow as AddNetworkScheme, but it checks .lmap names and uses "LinkMap" as the
            // base for the proposed name.
            var presents = await DataStore.Current.GetFileNamesWithExtension(selectedTag?.Id, "lmap");

            var newLinkMapDialogViewModel = new NewDialogViewModel(Strings.IDS_Create_network_scheme)
            {
                Name = NewCollectionNameAlgoritm.GenerateNewName("LinkMap", presents)
            }
                .AddNameValidationRule(
                    new NameProhibitedSymbolRule(),
                    new NameProhibitedOnWindowsRule(),
                    new NameAlreadyUsedRule(presents))
                .Initialize();
            await WindowManager.ShowDialogAsync(newLinkMapDialogViewModel);

            if (newLinkMapDialogViewModel.IsOkPressed)
            {
                await ExceptionHandler.RunSafelySave(async () =>
                {
                    var linkMapViewModel = LinkMapFileViewModel.CreateLinkMap();

                    // The link map is stored as UTF-8 JSON, serialized with the shared
                    // JsonSettings and then zipped.
                    var serializeObject = JsonConvert.SerializeObject(linkMapViewModel, JsonSettings.SerializerSettings);
                    var zippedData = ZipUtility.Zip(Encoding.UTF8.GetBytes(serializeObject));
                    var file = new UploadFileModel
                    {
                        Name = newLinkMapDialogViewModel.Name,
                        ZippedData = zippedData
                    };

                    file.SetExtension(FileType.LinkMap);

                    var resultAdd = await DivideAndUploadFiles(selectedTag?.Id, new List<UploadFileModel> { file });

                    await SelectFileInTag(selectedTag, resultAdd.Item1);
                });
            }
        }

        public async Task AddLocation()
        {
            // ShowOverlapRightPanel returning false means the panel was cancelled, and nothing is
            // created.
            var addLocationViewModel = new AddLocationViewModel();
            
            //Открываем панель добавления точки
            if (!await RightPanelManagerViewModel.ShowOverlapRightPanel(addLocationViewModel, true))
                return;

            // The location is created in the graph and added to the panel before the DataStore
            // call, so it appears locally before it is persisted.
            var location = _infrastructureProvider.Graph.CreateLocation();
            location.City = addLocationViewModel.City;
            location.StreetAddress = addLocationViewModel.Street;
            location.GeoPoint = addLocationViewModel.LocationMarker.GeoPoint.ToPortablePoint();
            CollectionsPanel.AddNewLocation(location);

            await ExceptionHandler.RunSafelySave(async () =>
            {
                await DataStore.Current.AddLocation(location);
            });
        }


        public async Task AddRoute()
        {
            // The route editor is offered the current children of MyNetwork as candidate
            // locations.
            var locations = CollectionsPanel.MyNetwork.Childs.ToList();
            var addNetRouteViewModel = new AddNetRouteViewModel(locations).Update();

            if (!await RightPanelManagerViewModel.ShowOverlapRightPanel(addNetRouteViewModel, true))
                return;

            var newRoute = addNetRouteViewModel.ToRoute();
            await ExceptionHandler.RunSafelySave(async () =>
            {
                // Unlike AddLocation, the route is stored first, and the record returned by the
                // store is what enters the graph and the panel.
                var routeRecord = await DataStore.Current.AddNetRoute(ToApiRoute(newRoute));
                OnAddNetRoute(routeRecord).IsSelected = true;
            });
        }

        public NetRouteViewModel OnAddNetRoute(ApiNetRoute apiNetRoute)
        {
            // Adds the route to the graph, then inserts its view model into MyNetRoutes sorted by
            // name, and returns it so the caller can select it.
            var netRoute = FromApiRoute(apiNetRoute);
            _infrastructureProvider.Graph.NetRoutes.Add(netRoute);
            var x = new NetRouteViewModel(netRoute);
            CollectionsPanel.MyNetRoutes.Childs.AddSorted(x, CollectionViewModel.NameComparer);
            return x;
        }

        /// <summary>
        /// Maps Path to Cables and Locations to EndLocations; ToApiRoute applies the same mapping
        /// in reverse.
        /// </summary>
        private static NetRoute FromApiRoute(ApiNetRoute apiNetRoute)
        {
            return new NetRoute
            {
                Id = apiNetRoute.Id,
                Name = apiNetRoute.Name,
                Cables = apiNetRoute.Path,
                EndLocations = apiNetRoute.Locations,
            };
        }
        
        private static ApiNetRoute ToApiRoute(NetRoute route)
        {
            return new ApiNetRoute
            {
                Id = route.Id,
                Name = route.Name,
                Path = route.Cables,
                Locations = route.EndLocations,
            };
        }

        public async Task EditRoute(NetRouteViewModel netRouteVm)
        {
            var locationVms = CollectionsPanel.MyNetwork.Childs.ToList();
            
            // Single throws unless exactly one listed location matches each of EndLocations[0] and
            // EndLocations[1].
            AddNetRouteViewModel addRouteViewModel = new AddNetRouteViewModel(locationVms)
            {
                Name = netRouteVm.Name,
                SelectedStartLocation =
                    locationVms.Single(x=> x.Location.Id == netRouteVm.Route.EndLocations[0]),
                SelectedEndLocation = locationVms.Single(x => x.Location.Id == netRouteVm.Route.EndLocations[1])
            };
            // The current path is found by comparing the string form of each candidate cable route
            // with the route's own string. First throws if none matches.
            addRouteViewModel.SelectedRoute =
                addRouteViewModel.Routes.First(route =>
                    NetRoute.ToString(FiberizerWebDataOperationsService.PathEnumeration.CableRoute.ToStringArray(route)) == netRouteVm.Route.ToString());

            if (await RightPanelManagerViewModel.ShowOverlapRightPanel(addRouteViewModel, true))
            {
                var updatedRoute = addRouteViewModel.ToRoute();
                var apiRoute = ToApiRoute(updatedRoute);
                // The Id is taken from the edited view model, so the update targets the existing
                // route.
                apiRoute.Id = netRouteVm.Id;
                
                await ExceptionHandler.RunSafelySave(async () =>
                {
                    await DataStore.Current.UpdateNetRoute(apiRoute);
                    OnUpdateNetRoute(apiRoute);
                });
            }
        }

        public void OnUpdateNetRoute(ApiNetRoute apiNetRoute)
        {
            // Routes with no view model are ignored; SingleOrDefault throws if two view models
            // share the id.
            var netRouteVm = CollectionsPanel.MyNetRoutes.Childs.SingleOrDefault(x => x.Id == apiNetRoute.Id);
            if (netRouteVm is null)
                return;

            var route = FromApiRoute(apiNetRoute);
            netRouteVm.UpdateRoute(route);
        }
    }
}
