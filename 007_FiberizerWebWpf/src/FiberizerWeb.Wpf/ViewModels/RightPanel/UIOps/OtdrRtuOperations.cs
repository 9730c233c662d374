/*
 * Creates, edits and deletes OTDR and RTU instruments from the right panel, and keeps the
 * instruments tree in the collections panel in step with the data store. The public dialog methods
 * build a view model and show it through the right-panel manager. Only after the user confirms do
 * they convert the result to an API model and save it inside the exception handler's safe-save
 * wrapper. The Add and Delete overloads that take API models or ids call the store first and then
 * update the tree through the matching On* method; that method can also be called on its own with
 * selection turned off. Static converters move data between the persisted Otdr and Rtu entities,
 * which keep list data as JSON strings, and the typed API models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AutoMapper;
using Fiberizer.Common;
using FiberizerApi.Shared.Models;
using FiberizerReport;
using FiberizerWeb.Abstract;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ViewModels.RightPanel;
using InventoryProj.Common.PCL.Utils;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace FiberizerWeb.ViewModels.UIOps
{
    /// <summary>
    /// Holds only the injected services and a shared mapper, so every tree change goes through the
    /// collections panel given to the constructor.
    /// </summary>
    public class OtdrRtuOperations
    {
        /// <summary>
        /// Built once and shared by every instance. Each conversion between the Otdr entity and
        /// OtdrManageViewModel goes through the mappings in FiberizerWebMappingProfile.
        /// </summary>
        private static readonly IMapper FiberizerWebMapper = new MapperConfiguration(cfg =>
                                                             {
                                                                 cfg.AddProfile<FiberizerWebMappingProfile>();
                                                             }).CreateMapper();
        
        /// <summary>
        /// The store is reached through _dataStore.Current on every call rather than cached, so
        /// each operation uses whichever store is current at that moment.
        /// </summary>
        private readonly DataStore _dataStore;
        private readonly CollectionsPanelViewModel _collectionsPanel;
        private readonly IExceptionHandler _exceptionHandler;
        private readonly RightPanelManagerViewModel _rightPanelManagerViewModel;
        private readonly IMessageBoxService _messageBoxService;

        public OtdrRtuOperations(DataStore dataStore, 
                                 CollectionsPanelViewModel collectionsPanel,
                                 IExceptionHandler exceptionHandler,
                                 RightPanelManagerViewModel rightPanelManagerViewModel,
                                 IMessageBoxService messageBoxService)
        {
            _dataStore = dataStore;
            _collectionsPanel = collectionsPanel;
            _exceptionHandler = exceptionHandler;
            _rightPanelManagerViewModel = rightPanelManagerViewModel;
            _messageBoxService = messageBoxService;
        }

        #region Public methods

        /// <summary>
        /// The defaults below are mapped into a dialog view model and shown as an overlapping
        /// panel. On confirmation the dialog is mapped back to an Otdr, converted to ApiOtdr and
        /// stored, and the new node is then selected in the tree.
        /// </summary>
        [UsedImplicitly]
        public async Task AddOtdr()
        {
            // Parameters, Lmaxs, Lress and Tps are JSON text because the Otdr entity stores them
            // as strings. ToApiOtdr later deserializes them, so any edit here must stay valid JSON
            // of the matching shape: a list of parameter objects, a list of doubles, a list of
            // doubles and a list of integers.
            Otdr defaultOtdr = new Otdr
            {
                Id = Guid.NewGuid(),
                SupplierName = "Fiberizer",
                MainframeId = "LORVAREL-350 V",
                OpticalModuleSerialNumber = "1",
                MaxNumberOfSamplingPoints = 100000,

                DateOfPurchase = DateTime.Now,
                CheckPeriodInMonths = 12,
                Parameters = "[" +
                             "{\"Wavelength\":1310.0,\"DynamicRange\":42.0,\"MinAttenuationDeadZone\":4.0,\"OpticalConnectorType\":\"SC/UPC\"}," +
                             "{\"Wavelength\":1490.0,\"DynamicRange\":42.0,\"MinAttenuationDeadZone\":4.0,\"OpticalConnectorType\":\"SC/UPC\"}," +
                             "{\"Wavelength\":1550.0,\"DynamicRange\":42.0,\"MinAttenuationDeadZone\":4.0,\"OpticalConnectorType\":\"SC/UPC\"}" +
                             "]",
                 Lmaxs = "[0.5,1.0,2.0,5.0,10.0,20.0,40.0,80.0,120.0,160.0,240.0]",
                 Lress = "[0.16,0.32,0.64,1.2,2.5,5.0,7.0,12.0]",
                 Tps = "[6,10,30,100,300,500,1000,3000,10000,20000]",
                 InnerFiberLengthInMeters = 50
            };

            // The mapped and initialized dialog is assigned before the try block, so the finally
            // below disposes it on every path, including cancellation.
            OtdrManageViewModel newOtdrDialogViewModel =
                FiberizerWebMapper.Map<Otdr, OtdrManageViewModel>(defaultOtdr).Initialize();
            
            try {
                newOtdrDialogViewModel.CanOk = true;
                newOtdrDialogViewModel.HeaderId = "IDS_OTDR";
                newOtdrDialogViewModel.OkTextId = "IDS_Create";
                // Holds the names of the devices already in the instruments root, so the dialog
                // can reject a duplicate. FixName is called only after this list is set.
                newOtdrDialogViewModel.AlreadyUsedOtdrNames = GetAlreadyUsedDevicesNames();
                newOtdrDialogViewModel.FixName();

                // A false result means the panel was closed without confirming. Nothing is saved,
                // and the finally still disposes the dialog.
                if (!await _rightPanelManagerViewModel.ShowOverlapRightPanel(newOtdrDialogViewModel)) {
                    return;
                }

                // BeforeSave runs on the dialog before it is mapped back. Mapping, JSON parsing in
                // ToApiOtdr and the store call all run inside RunSafelySave, so their exceptions
                // are raised within the handler's wrapper.
                await _exceptionHandler.RunSafelySave(async () => {
                                                          Otdr otdrEntity =
                                                              FiberizerWebMapper.Map<OtdrManageViewModel, Otdr>(
                                                                  newOtdrDialogViewModel.BeforeSave());
                                                          await AddOtdr(ToApiOtdr(otdrEntity));
                                                      });
            }
            finally {
                // Runs whether the dialog was confirmed, cancelled or failed during saving.
                newOtdrDialogViewModel?.Dispose();
            }
        }

        /// <summary>
        /// Starts from a fresh id and a placeholder address. The address begins unvalidated and
        /// CanOk begins false, so the dialog itself must enable confirmation. After confirmation,
        /// port-count and monitoring changes are pushed first, and then the RTU built from the
        /// dialog is stored.
        /// </summary>
        public async Task AddRtu()
        {
            // InitializeAsync receives an empty connection list because a new RTU has no route
            // connections yet. SelectedIndex is 1 here, while the edit path opens at index 0.
            AddRtuViewModel addRtuVm = await new AddRtuViewModel {
                                                     RtuSettingsTabViewModel =
                                                         new RtuSettingsTabViewModel {
                                                                                         Id = Guid.NewGuid(),
                                                                                         Address = "http://localhost",
                                                                                         AddressWasValidated = false,
                                                                                         AlreadyUsedNames =
                                                                                             GetAlreadyUsedDevicesNames()
                                                                                     },
                                                     RtuMonitoringTabViewModel = new RtuMonitoringTabViewModel(),
                                                     SelectedIndex = 1,
                                                     OkTextId = "IDS_Create",
                                                     CanShowMonitoringTab = false,
                                                     CanOk = false
                                                 }.InitializeAsync(new List<ApiRtuRouteConnection>());

            try {
                if (!await _rightPanelManagerViewModel.ShowOverlapRightPanel(addRtuVm)) {
                    return;
                }

                // Runs before the store call, so any port-count or monitoring change is attempted
                // while the dialog is still alive and before ToApiRtu reads the tabs.
                await UpdateUsingSignalRAsync(addRtuVm);

                await _exceptionHandler.RunSafelySave(async () => {
                                                          // Takes the AddRtuViewModel branch of ToApiRtu: the
                                                          // settings tab id is reused unless it is Guid.Empty,
                                                          // and ports are numbered by their list position.
                                                          ApiRtu rtuEntity = ToApiRtu(addRtuVm);
                                                          await AddRtu(rtuEntity);
                                                      });
            }
            finally {
                addRtuVm?.Dispose();
            }
        }

        /// <summary>
        /// Shows the device name in the confirmation question. On refusal nothing else runs;
        /// otherwise the id overload removes the device from the store and then from the tree.
        /// </summary>
        public async Task DeleteOtdr(OtdrViewModel otdrVm)
        {
            if (!await _messageBoxService.AskDelete(
                    string.Format(Languages.Strings.IDS_Are_you_sure_you_want_to_delete_X, otdrVm.Name),
                    Languages.Strings.IDS_Remove_OTDR)) {
                return;
            }

            // The deletion runs inside the safe-save wrapper, so a store failure is raised there
            // rather than in the caller.
            await _exceptionHandler.RunSafelySave(async () => { await DeleteOtdr(otdrVm.Id); });
        }

        /// <summary>
        /// Same flow as DeleteOtdr, using the RTU strings and the RTU id overload.
        /// </summary>
        public async Task DeleteRtu(RtuViewModel rtuVm)
        {
            if (!await _messageBoxService.AskDelete(
                    string.Format(Languages.Strings.IDS_Are_you_sure_you_want_to_delete_X, rtuVm.Name),
                    Languages.Strings.IDS_Remove_RTU)) {
                return;
            }

            await _exceptionHandler.RunSafelySave(async () => { await DeleteRtu(rtuVm.Id); });
        }

        #endregion

        #region Sync external (signalr triggered) / Async (localy triggered) comands

        /// <summary>
        /// The entity returned by the store, not the argument, becomes the tree node and supplies
        /// the returned id. The node is selected because select is passed as true.
        /// </summary>
        public async Task<Guid> AddOtdr(ApiOtdr apiOtdr)
        {
            ApiOtdr apiOtdrEntity = await _dataStore.Current.AddOtdr(apiOtdr);
            return OnAddOtdr(apiOtdrEntity, true);
        }

        /// <param name="select">This is false when add OTDR triggered from signalr</param>
        public Guid OnAddOtdr(ApiOtdr apiOtdr, bool select)
        {
            var otdrVm = new OtdrViewModel(apiOtdr);
            // AddSorted inserts at the position given by NameComparer, which keeps the instruments
            // list in name order without re-sorting it.
            _collectionsPanel.MyInstruments.Childs.AddSorted(otdrVm,
                                                             CollectionViewModel.NameComparer);

            // When select is false the current selection and expansion are left untouched.
            if (select) {
                _collectionsPanel.SelectAndExpandCollection(apiOtdr.Id);
            }

            return apiOtdr.Id;
        }

        /// <summary>
        /// Same order as the OTDR overload: the store call first, then the tree node built from the
        /// returned ApiRtu, which is then selected.
        /// </summary>
        public async Task<Guid> AddRtu(ApiRtu apiRtu)
        {
            ApiRtu apiRtuEntity = await _dataStore.Current.AddRtu(apiRtu);
            return OnAddRtu(apiRtuEntity, true);
        }

        /// <param name="select">This is false when add RTU triggered from signalr</param>
        public Guid OnAddRtu(ApiRtu apiRtu, bool select)
        {
            var rtuVm = new RtuViewModel(apiRtu);
            _collectionsPanel.MyInstruments.Childs.AddSorted(rtuVm, CollectionViewModel.NameComparer);

            if (select) {
                _collectionsPanel.SelectAndExpandCollection(apiRtu.Id);
            }

            return apiRtu.Id;
        }

        /// <summary>
        /// The store deletion is awaited before the tree changes, so if it throws, the node stays
        /// in the tree.
        /// </summary>
        public async Task DeleteOtdr(Guid otdrId)
        {
            await _dataStore.Current.DeleteOtdr(otdrId);
            OnDeleteOtdrs(new List<Guid> { otdrId });
        }

        /// <summary>
        /// Takes a list so that several removals can be applied in one call. Ids with no matching
        /// OTDR node are ignored, so applying the same delete twice has no further effect.
        /// </summary>
        public void OnDeleteOtdrs(List<Guid> otdrIds)
        {
            RootInstrumentsViewModel rootInstrumentsVm = _collectionsPanel.MyInstruments;
            foreach (var otdrId in otdrIds) {
                // Only OTDR nodes are searched, so an RTU with the same id is not removed here.
                // SingleOrDefault throws if two OTDR nodes share an id.
                OtdrViewModel otdrVm = rootInstrumentsVm.Childs.OfType<OtdrViewModel>()
                                                        .SingleOrDefault(x => x.Id == otdrId);
                if (otdrVm != null) {
                    rootInstrumentsVm.RemoveChild(otdrVm);
                }
            }
        }

        /// <summary>
        /// Same order as DeleteOtdr: the store delete first, then the tree update through the
        /// list-taking method.
        /// </summary>
        public async Task DeleteRtu(Guid rtuId)
        {
            await _dataStore.Current.DeleteRtu(rtuId);
            OnDeleteRtus(new List<Guid> { rtuId });
        }

        /// <summary>
        /// Mirrors OnDeleteOtdrs for RtuViewModel nodes: unknown ids are skipped, and an id shared
        /// by two RTU nodes makes SingleOrDefault throw.
        /// </summary>
        public void OnDeleteRtus(List<Guid> rtuIds)
        {
            RootInstrumentsViewModel rootInstrumentsVm = _collectionsPanel.MyInstruments;
            foreach (var rtuId in rtuIds) {
                RtuViewModel rtuVm = rootInstrumentsVm.Childs.OfType<RtuViewModel>()
                                                      .SingleOrDefault(x => x.Id == rtuId);
                if (rtuVm == null) {
                    continue;
                }

                rootInstrumentsVm.RemoveChild(rtuVm);
            }
        }

        /// <returns>Returns modified otdr or null if nothing modified.</returns>
        public async Task<ApiOtdr> EditOtdr(ApiOtdr apiOtdr)
        {
            // Turns the API model back into the entity form with its JSON strings. This lets the
            // dialog be filled through the same AutoMapper mapping as in AddOtdr, and gives an
            // original to compare the edited result against.
            var otdr = FromApiOtdr(apiOtdr);

            using (OtdrManageViewModel editOtdrDialogViewModel =
                FiberizerWebMapper.Map<Otdr, OtdrManageViewModel>(otdr).Initialize()) {
                editOtdrDialogViewModel.CanOk = true;
                editOtdrDialogViewModel.HeaderId = "IDS_OTDR";
                editOtdrDialogViewModel.OkTextId = "IDS_Save";
                // The device's own current name is removed from the taken list, so keeping the
                // same name is not treated as a duplicate. Except also drops repeated names.
                editOtdrDialogViewModel.AlreadyUsedOtdrNames =
                    GetAlreadyUsedDevicesNames().Except(new[] { editOtdrDialogViewModel.Name }).ToList();

                if (!await _rightPanelManagerViewModel.ShowOverlapRightPanel(editOtdrDialogViewModel)) {
                    return null;
                }

                // BeforeSave runs first, as in AddOtdr, and the dialog is mapped to a new Otdr
                // that is separate from the original.
                var modifiedOtdr = FiberizerWebMapper.Map<OtdrManageViewModel, Otdr>(editOtdrDialogViewModel.BeforeSave());

                // Compares every public property of Otdr; the JSON fields compare as text, so an
                // edited wavelength list shows up as a changed string. With no differences the
                // store is not called and null is returned, the same result as a cancelled dialog.
                if (!GetDifferentProperties(modifiedOtdr, otdr).Any()) {
                    return null;
                }

                // The update runs inside the safe-save wrapper. The method then returns the edited
                // entity converted back to ApiOtdr, which parses its JSON fields again.
                await _exceptionHandler.RunSafelySave(async () => { await _dataStore.Current.UpdateOtdr(modifiedOtdr); });
                return ToApiOtdr(modifiedOtdr);
            }
        }

        /// <returns>Returns modified rtu or null if nothing modified.</returns>
        public async Task<ApiRtu> EditRtu(ApiRtu apiRtu)
        {
            // The settings tab is filled from the stored RTU, with its own name excluded from the
            // taken names and the address marked as validated. Both PortsCount and
            // InitialPortsCount start at the stored count, and the monitoring tab receives the
            // stored ports and connections. The using block disposes the dialog on every exit
            // path.
            using (var addRtuVm = await new AddRtuViewModel {
                RtuSettingsTabViewModel = new RtuSettingsTabViewModel {
                                              Id = apiRtu.Id,
                                              Name = apiRtu.Name,
                                              Address = apiRtu.Address,
                                              AddressWasValidated = true,
                                              AlreadyUsedNames =
                                                  GetAlreadyUsedDevicesNames().Except(new[] { apiRtu.Name })
                                                                              .ToList(),

                                              OpticalModuleSerialNumber = apiRtu.OpticalModuleSerialNumber,
                                              MainframeId = apiRtu.MainframeId,
                                              PortsCount = apiRtu.PortsCount,
                                              InitialPortsCount = apiRtu.PortsCount,
                                              Connections = apiRtu.Connections,
                                              LaserUnits = apiRtu.LaserUnits
                                          },
                RtuMonitoringTabViewModel = new RtuMonitoringTabViewModel { IsEnabled = apiRtu.IsMonitoringEnabled }
                                            .SetInitialPorts(apiRtu.Ports, apiRtu.Connections),
                SelectedIndex = 0,
                OkTextId = "IDS_Save"
            }.InitializeAsync(apiRtu.Connections)) {
                // A second argument of false is passed here, unlike on the add paths. On cancel
                // the original apiRtu is returned unchanged rather than null.
                if (!await _rightPanelManagerViewModel.ShowOverlapRightPanel(addRtuVm, false)) {
                    return apiRtu;
                }

                // Passes the stored RTU alongside the edited tabs. Because this runs before the
                // change check, port and monitoring requests are attempted even if the comparison
                // below finds nothing to save.
                await UpdateUsingSignalRAsync(addRtuVm, apiRtu);
                var modifiedApiRtu = ToApiRtu(addRtuVm);

                // Scalar properties are compared by reflection with the three collection
                // properties skipped. Lists compare by reference in GetDifferentProperties, so two
                // separately built lists would always count as different. If any scalar differs,
                // this block is skipped and the RTU is saved.
                if (!GetDifferentProperties(modifiedApiRtu, apiRtu,
                                            new[] { nameof(ApiRtu.Connections), nameof(ApiRtu.LaserUnits), nameof(ApiRtu.Ports) }).Any()) {
                    // applied only if only collections changed
                    var settingsTab = addRtuVm.RtuSettingsTabViewModel;
                    var monitoringTab = addRtuVm.RtuMonitoringTabViewModel;
                    // Pairs edited and stored ports by position. Zip stops at the shorter list,
                    // which is why the count check below must pass before the pairwise checks
                    // prove anything.
                    var comparePorts = monitoringTab.Ports
                                                    .Zip(apiRtu.Ports, (viewModel, model) => new { viewModel, model })
                                                    .ToList();
                    // Laser units are compared through their JSON text. A port counts as unchanged
                    // when its number equals the view model Index, its Period equals PeriodInSec,
                    // its enabled state matches and its base trace file id matches. The state test
                    // reads as (State != "disabled") == Enabled: a stored "disabled" port with
                    // Enabled false gives false == false, a match, and any other stored state with
                    // Enabled true gives true == true.
                    if (JsonConverterHelper.Serialize(settingsTab.LaserUnits) ==
                        JsonConverterHelper.Serialize(apiRtu.LaserUnits) &&
                        monitoringTab.Ports.Count == apiRtu.Ports.Count &&
                        comparePorts.All(port => port.model.PortNumber == port.viewModel.Index) &&
                        comparePorts.All(port => port.model.Period == port.viewModel.PeriodInSec()) &&
                        comparePorts.All(port => port.model.State != "disabled" == port.viewModel.Enabled) &&
                        comparePorts.All(port => port.model.BaseSorFileId == port.viewModel.BaseTrace.BaseSorFileId)) {
                        // Scalars, laser units and ports are all unchanged, so no store update is
                        // made and null tells the caller there is nothing to apply.
                        return null;
                    }
                }

                // FromApiRtu serializes LaserUnits into MeasurementParameters before the update.
                // The ApiRtu built from the dialog is returned once the wrapper completes.
                await _exceptionHandler.RunSafelySave(async () => {
                                                          await _dataStore.Current.UpdateRtu(FromApiRtu(modifiedApiRtu));
                                                      });
                return modifiedApiRtu;
            }
        }

        #endregion

        /// <summary>
        /// Pushes device-side changes chosen in the dialog. The port count is changed first, only
        /// when the settings tab reports it should be; monitoring then receives the settings tab
        /// after that change. apiRtu is null for a new RTU.
        /// </summary>
        private static async Task UpdateUsingSignalRAsync(AddRtuViewModel addRtuViewModel, ApiRtu apiRtu = null)
        {
            var settingsTab = addRtuViewModel.RtuSettingsTabViewModel;
            var monitoringTab = addRtuViewModel.RtuMonitoringTabViewModel;

            if (settingsTab.ShouldChangePortsCount) {
                await settingsTab.TryChangePortsCountAsync();
            }

            await monitoringTab.TryChangeMonitoringAsync(settingsTab, apiRtu);
        }

        /// <summary>
        /// Returns the names of public properties whose values differ, reading the properties from
        /// the runtime type of left, so right must expose those same properties for GetValue to
        /// succeed. Names in skipProperties are left out.
        /// </summary>
        private static List<string> GetDifferentProperties(object left, object right, params string[] skipProperties)
        {
            return left.GetType().GetProperties()
                       .Where(pi => !skipProperties.Contains(pi.Name))
                       .Where(pi => {
                           object otherValue = pi.GetValue(right, null);
                           object thisValue = pi.GetValue(left, null);
                           // The same reference, or both values null, counts as equal. Value types
                           // never pass this test because each GetValue call boxes the value anew,
                           // so they fall through to Equals.
                           if (otherValue == thisValue) {
                               return false;
                           }

                           // One null and one non-null value counts as a difference. Otherwise
                           // Equals decides: strings and numbers compare by value, while lists and
                           // classes without an override compare by reference.
                           return otherValue == null || thisValue == null || !otherValue.Equals(thisValue);
                       })
                       .Select(x => x.Name)
                       .ToList();
        }

        /// <summary>
        /// Reads names from the single root of type
        /// StrongCollectionViewModel&lt;InstrumentViewModel&gt;. Single throws if there is no such
        /// root or more than one, and duplicate names are returned as they are.
        /// </summary>
        public List<string> GetAlreadyUsedDevicesNames()
        {
            return _collectionsPanel.Roots.OfType<StrongCollectionViewModel<InstrumentViewModel>>().Single().Children
                                    .Select(x => x.Name)
                                    .ToList();
        }

        /// <summary>
        /// Parses the four JSON string fields into typed lists; a malformed string makes
        /// JsonConvert throw. The TL1 settings, also stored as JSON, are converted only when
        /// present, otherwise Tl1ServiceParameters stays null.
        /// </summary>
        public static ApiOtdr ToApiOtdr(Otdr otdr)
        {
            var apiOtdr = new ApiOtdr {
                Id = otdr.Id,
                SupplierName = otdr.SupplierName,
                OpticalModuleSerialNumber = otdr.OpticalModuleSerialNumber,
                MainframeId = otdr.MainframeId,
                MaxNumberOfSamplingPoints = otdr.MaxNumberOfSamplingPoints,
                Parameters = JsonConvert.DeserializeObject<List<ApiOtdrParameters>>(otdr.Parameters),
                Lmaxs = JsonConvert.DeserializeObject<List<double>>(otdr.Lmaxs),
                Lress = JsonConvert.DeserializeObject<List<double>>(otdr.Lress),
                Tps = JsonConvert.DeserializeObject<List<int>>(otdr.Tps),
                DateOfPurchase = otdr.DateOfPurchase,
                IsReal = otdr.IsReal,
                CheckPeriodInMonths = otdr.CheckPeriodInMonths,
                SoftwareVersion = otdr.SoftwareVersion,
                InnerFiberLengthInMeters = otdr.InnerFiberLengthInMeters,
            };

            if (otdr.RealOtdrTl1ServiceParameters != null)
            {
                RealOtdrTl1ServiceParameters tl1ServiceParameters = JsonConverterHelper.Deserialize<RealOtdrTl1ServiceParameters>(otdr.RealOtdrTl1ServiceParameters);
                apiOtdr.Tl1ServiceParameters = new ApiTl1ServiceParameters();

                // Server and OtdrConnection are created only when their source sections exist, so
                // either may remain null. LmaxToResolutions is copied as it is.
                if (tl1ServiceParameters.TraceClientParameters != null) {
                    apiOtdr.Tl1ServiceParameters.Server = new ApiTl1Server
                    {
                        Address = tl1ServiceParameters.TraceClientParameters.Address,
                        Port = tl1ServiceParameters.TraceClientParameters.Port,
                    };
                }
                    
                if (tl1ServiceParameters.ConnDevInitParameters != null) {
                    apiOtdr.Tl1ServiceParameters.OtdrConnection = new ApiTl1OtdrConnection
                    {
                        ConnectionType = tl1ServiceParameters.ConnDevInitParameters.ConnType,
                        PortNameOrHost = tl1ServiceParameters.ConnDevInitParameters.PortNameOrHost,
                        PortSpeedOrPortNumber = tl1ServiceParameters.ConnDevInitParameters.PortSpeedOrPortNumber,
                    };
                }

                apiOtdr.Tl1ServiceParameters.LmaxToResolutions = tl1ServiceParameters.LmaxToResolutions;
            }

            return apiOtdr;
        }

        /// <summary>
        /// Accepts either a persisted Rtu or the add/edit dialog view model. Any other type,
        /// including null, reaches the throw at the end.
        /// </summary>
        public static ApiRtu ToApiRtu([NotNull] object obj)
        {
            // MeasurementParameters JSON becomes the nested laser-unit dictionary. Null
            // Connections or Ports stay null through the ?. operator.
            if (obj is Rtu rtu) {
                return new ApiRtu {
                    Id = rtu.Id,
                    OpticalModuleSerialNumber = rtu.OpticalModuleSerialNumber,
                    MainframeId = rtu.MainframeId,
                    LaserUnits = JsonConverterHelper.Deserialize<Dictionary<string, Dictionary<string, ApiRtuLaserUnitSetting>>>(rtu.MeasurementParameters),
                    Address = rtu.Address,
                    Connections = rtu.Connections?.Select(c => new ApiRtuRouteConnection {
                        RtuId = c.RtuId,
                        RouteId = c.RouteId,
                        FiberNumber = c.FiberNumber,
                        InverseDirection = c.InverseDirection,
                        PortNumber = c.PortNumber
                    }).ToList(),
                    Ports = rtu.Ports?.Select(x => new ApiRtuPort {
                        RtuId = x.RtuId,
                        PortNumber = x.PortNumber,
                        State = x.State,
                        Period = x.Period,
                        LastSucceeded = x.LastSucceeded,
                        LastFailed = x.LastFailed,
                        BaseSorFileId = x.BaseSorFileId,
                    }).ToList(),
                    IsMonitoringEnabled = rtu.IsMonitoringEnabled
                };
            }
            else if (obj is AddRtuViewModel addRtuViewModel) {
                var monitoringTabViewModel = addRtuViewModel.RtuMonitoringTabViewModel;
                var settingsTabViewModel = addRtuViewModel.RtuSettingsTabViewModel;
                // A tab id of Guid.Empty is replaced with a fresh id. The same id is written into
                // every port's RtuId, so the ports and the RTU agree.
                Guid rtuId = settingsTabViewModel.Id == Guid.Empty
                                 ? Guid.NewGuid()
                                 : settingsTabViewModel.Id;

                // Ports are numbered by their zero-based position in the monitoring tab, so the
                // third port in the list gets PortNumber 2. Period comes from PeriodInSec, the
                // same value EditRtu compares with the stored Period.
                return new ApiRtu {
                    Id = rtuId,
                    Name = settingsTabViewModel.Name,
                    Address = settingsTabViewModel.Address,
                    OpticalModuleSerialNumber = settingsTabViewModel.OpticalModuleSerialNumber,
                    MainframeId = settingsTabViewModel.MainframeId,
                    PortsCount = settingsTabViewModel.PortsCount,
                    LaserUnits = settingsTabViewModel.LaserUnits,
                    Connections = settingsTabViewModel.Connections,
                    IsMonitoringEnabled = monitoringTabViewModel.IsEnabled,
                    Ports = monitoringTabViewModel.Ports?.Select(
                        (port, index) => new ApiRtuPort {
                            RtuId = rtuId,
                            PortNumber = index,
                            State = port.State,
                            Period = port.PeriodInSec(),
                            LastSucceeded = port.LastSucceeded,
                            LastFailed = port.LastFailed,
                            BaseSorFileId = port.BaseTrace.BaseSorFileId,
                        }).ToList()
                };
            }

            // Reached for null or for any type other than Rtu and AddRtuViewModel.
            throw new InvalidCastException();
        }

        /// <summary>
        /// Reverses ToApiOtdr: the typed lists are serialized back to JSON strings. TL1 settings
        /// are converted and serialized only when present; otherwise RealOtdrTl1ServiceParameters
        /// is left unset.
        /// </summary>
        public static Otdr FromApiOtdr(ApiOtdr apiOtdr)
        {
            var defaultOtdr = new Otdr {
                Id = apiOtdr.Id,
                SupplierName = apiOtdr.SupplierName,
                OpticalModuleSerialNumber = apiOtdr.OpticalModuleSerialNumber,
                MainframeId = apiOtdr.MainframeId,
                MaxNumberOfSamplingPoints = apiOtdr.MaxNumberOfSamplingPoints,
                Parameters = JsonConvert.SerializeObject(apiOtdr.Parameters),
                Lmaxs = JsonConvert.SerializeObject(apiOtdr.Lmaxs),
                Lress = JsonConvert.SerializeObject(apiOtdr.Lress),
                Tps = JsonConvert.SerializeObject(apiOtdr.Tps),
                DateOfPurchase = apiOtdr.DateOfPurchase,
                IsReal = apiOtdr.IsReal,
            };

            if (apiOtdr.Tl1ServiceParameters != null)
            {
                defaultOtdr.RealOtdrTl1ServiceParameters = JsonConverterHelper.Serialize(FromApiTl1ServiceParameters(apiOtdr.Tl1ServiceParameters));
            }

            defaultOtdr.CheckPeriodInMonths = apiOtdr.CheckPeriodInMonths;
            defaultOtdr.SoftwareVersion = apiOtdr.SoftwareVersion;
            defaultOtdr.InnerFiberLengthInMeters = apiOtdr.InnerFiberLengthInMeters;
            return defaultOtdr;
        }

        /// <summary>
        /// Reverses the Rtu branch of ToApiRtu: LaserUnits are serialized into
        /// MeasurementParameters, and Connections and Ports are copied element by element into new
        /// lists, or left null when the API lists are null.
        /// </summary>
        public static Rtu FromApiRtu([NotNull] ApiRtu apiRtu)
        {
            return new Rtu {
                Id = apiRtu.Id,
                Name = apiRtu.Name,
                Address = apiRtu.Address,
                OpticalModuleSerialNumber = apiRtu.OpticalModuleSerialNumber,
                MainframeId = apiRtu.MainframeId,
                PortsCount = apiRtu.PortsCount,
                MeasurementParameters = JsonConverterHelper.Serialize(apiRtu.LaserUnits),
                Connections = apiRtu.Connections != null ? new List<RtuRouteConnection>(apiRtu.Connections.Select(x => new RtuRouteConnection(){
                    FiberNumber = x.FiberNumber,
                    InverseDirection = x.InverseDirection,
                    PortNumber = x.PortNumber,
                    RouteId = x.RouteId,
                    RtuId = x.RtuId,
                })) : null,
                Ports = apiRtu.Ports != null ? new List<RtuPort>(apiRtu.Ports.Select(x => new RtuPort {
                    RtuId = x.RtuId,
                    PortNumber = x.PortNumber,
                    State = x.State,
                    Period = x.Period,
                    LastSucceeded = x.LastSucceeded,
                    LastFailed = x.LastFailed,
                    BaseSorFileId = x.BaseSorFileId
                })) : null,
                IsMonitoringEnabled = apiRtu.IsMonitoringEnabled
            };
        }

        /// <summary>
        /// Mirrors the TL1 part of ToApiOtdr: each section is built only when the matching API
        /// section is non-null, and LmaxToResolutions is passed through. The argument itself must
        /// not be null, since its members are read directly.
        /// </summary>
        public static RealOtdrTl1ServiceParameters FromApiTl1ServiceParameters(ApiTl1ServiceParameters tl1ServiceParameters)
        {
            var realOtdrTl1ServiceParameters = new RealOtdrTl1ServiceParameters();

            if (tl1ServiceParameters.Server != null)
            {
                realOtdrTl1ServiceParameters.TraceClientParameters = new RealOtdrTl1ServiceParameters.ServerParameters
                {
                    Address = tl1ServiceParameters.Server.Address,
                    Port = tl1ServiceParameters.Server.Port,
                };
            }

            if (tl1ServiceParameters.OtdrConnection != null)
            {
                realOtdrTl1ServiceParameters.ConnDevInitParameters = new RealOtdrTl1ServiceParameters.CommandParameters
                {
                    ConnType = tl1ServiceParameters.OtdrConnection.ConnectionType,
                    PortNameOrHost = tl1ServiceParameters.OtdrConnection.PortNameOrHost,
                    PortSpeedOrPortNumber = tl1ServiceParameters.OtdrConnection.PortSpeedOrPortNumber,
                };
            }

            realOtdrTl1ServiceParameters.LmaxToResolutions = tl1ServiceParameters.LmaxToResolutions;

            return realOtdrTl1ServiceParameters;
        }
    }
}
