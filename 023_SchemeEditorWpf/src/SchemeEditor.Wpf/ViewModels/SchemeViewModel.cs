/*
 * Holds a scheme's elements (fibers, connectors and other equipment, including an OTDR) in a
 * private observable collection that is exposed read-only. Every change to that collection
 * refreshes IsEmpty and asks for a TopologyChanged event. Between Initialize and Cleanup these
 * requests are throttled through a subject and raised on the dispatcher; outside that window they
 * are raised at once, and SkipTopologyChangedEvent suppresses them entirely. Editing methods
 * require IsEditable, build new equipment from the toolbox selection, and pre-fill its wavelengths
 * with the intersection of those already defined on the scheme's equipment. Nested accessor
 * subclasses reach the private collection directly.
 */
using SchemeEditor.Infrastucture;
using SchemeEditorShared.V2;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerWeb.AbstractUi.Document;

namespace SchemeEditor.ViewModels
{
    public class SchemeViewModel : PropertyChangedBase, ISupportFullSize
    {
        public IHaveName Creator { get; set; }
        public IFullSizeManager FullSizeManager { get; }

        /// <summary>
        /// Defaults to true, so no TopologyChanged event is raised until something sets this to
        /// false.
        /// </summary>
        public bool SkipTopologyChangedEvent { get; set; } = true;

        public SchemeViewModel() : this(NameBox.Empty)
        {
        }

        /// <summary>
        /// Elements is created before the renderer, toolbox, properties tabs and helper objects are
        /// built. Any of them that reads Elements or the collection during construction therefore
        /// sees an empty collection, not null.
        /// </summary>
        public SchemeViewModel(IHaveName creator)
        {
            // Resolving the full-size manager may throw when no container provides it. The
            // exception is swallowed and FullSizeManager stays null, which IsReadOnly checks for.
            try
            {
                FullSizeManager = IoC.Get<IFullSizeManager>();
            }
            catch
            {
            }
            Creator = creator;
            
            InitElements();
            
            SchemeRenderer = new SchemeRenderer(this);
            Toolbox = new ToolboxViewModel();
            PropertiesTabs = new PropertiesTabsViewModel(this);

            // These helpers are constructed only for their effect on this scheme; no reference to
            // them is kept here.
            new SchemeViewModelValidator(this);
            new ConnectorDistanceCalculator(this);
            new SchemeDirtyFlagUpdater(this);
        }

        /// <summary>
        /// Calling this a second time does nothing, because the subject already exists.
        /// </summary>
        public void Initialize()
        {
            if (_delayedTopologyChangedEventSubject != null)
            {
                return;
            }
            _delayedTopologyChangedEventSubject = new Subject<DateTime>();
            // Throttle passes a value only after 10 ms pass with no newer one. For example, three
            // elements added in one loop send three OnNext calls but raise TopologyChanged once,
            // 10 ms after the last call. ObserveOnDispatcher runs the handler on the dispatcher of
            // the thread that calls Initialize.
            _delayedTopologyChangedEventSubscription =
                SubscribeOnDispatcher(_delayedTopologyChangedEventSubject
                                      .AsObservable()
                                      .Throttle(TimeSpan.FromMilliseconds(10)),
                                      _ => TopologyChanged?.Raise(this));
            
            // Only fibers and connectors already in the scheme at this moment are initialized
            // here.
            foreach (var fiberViewModel in Elements.OfType<FiberViewModel>())
            {
                fiberViewModel.Initialize();
            }
            foreach (var connectorViewModel in Elements.OfType<ConnectorViewModel>())
            {
                connectorViewModel.Initialize();
            }
        }

        /// <summary>
        /// Does nothing unless Initialize has run. Clearing the subject makes
        /// RaiseTopologyChangedEvent fall back to raising the event synchronously.
        /// </summary>
        public void Cleanup()
        {
            if (_delayedTopologyChangedEventSubject == null)
            {
                return;
            }
            _delayedTopologyChangedEventSubscription?.Dispose();
            _delayedTopologyChangedEventSubscription = null;
            _delayedTopologyChangedEventSubject = null;

            // Fibers and connectors are disposed here but stay in Elements.
            foreach (var fiberViewModel in Elements.OfType<FiberViewModel>())
            {
                fiberViewModel.Dispose();
            }
            foreach (var connectorViewModel in Elements.OfType<ConnectorViewModel>())
            {
                connectorViewModel.Dispose();
            }
        }
        
        private static IDisposable SubscribeOnDispatcher<T>(IObservable<T> observable, Action<T> onNext)
        {
            return observable.ObserveOnDispatcher().Subscribe(onNext);
        }

        public event EventHandler TopologyChanged;

        private Subject<DateTime> _delayedTopologyChangedEventSubject;
        private IDisposable _delayedTopologyChangedEventSubscription;

        /// <summary>
        /// Three paths: suppressed while SkipTopologyChangedEvent is true, raised immediately when
        /// not initialized, or queued through the throttled subject.
        /// </summary>
        internal void RaiseTopologyChangedEvent()
        {
            if (SkipTopologyChangedEvent)
            {
                return;
            }
            if (_delayedTopologyChangedEventSubject == null)
            {
                TopologyChanged?.Raise(this);
                return;
            }
            // The timestamp is only a payload to trigger the throttle; the subscriber ignores it.
            _delayedTopologyChangedEventSubject.OnNext(DateTime.Now);
        }

        private string _name;
        [Persistent]
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value)
                {
                    return;
                }
                _name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        private string _description;
        [Persistent]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description == value)
                {
                    return;
                }
                _description = value;
                NotifyOfPropertyChange(() => Description);
            }
        }

        private ObservableCollection<SchemeElementViewModel> _elements;

        public ReadOnlyObservableCollection<SchemeElementViewModel> Elements { get; private set; }

        /// <summary>
        /// ToList returns a snapshot, so a caller can change the scheme while enumerating the
        /// result.
        /// </summary>
        public IEnumerable<ConnectionViewModel> Connections
        {
            get { return Elements.OfType<ConnectionViewModel>().ToList(); }
        }

        public IEnumerable<EquipmentViewModel> Equipment
        {
            get { return Elements.OfType<EquipmentViewModel>().ToList(); }
        }

        /// <summary>
        /// Returns the first equipment, in collection order, that has no incoming equipment. It is
        /// null when no equipment exists or when every piece has an incoming one.
        /// </summary>
        public EquipmentViewModel RootEquipment
        {
            get { return Equipment.FirstOrDefault(e => e.IncomingEquipment == null); }
        }

        public bool IsEditable { get { return !_isReadOnly; } }
        
        public MeasurementParametersViewModel MeasurementParameters { get; set; }
        public SchemeRenderer SchemeRenderer { get; private set; }

        public ToolboxViewModel Toolbox { get; }

        /// <summary>
        /// The CollectionChanged handler in InitElements raises the change notification for this
        /// property.
        /// </summary>
        public bool IsEmpty
        {
            get { return !Elements.Any(); }
        }

        private SchemeElementViewModel _selectedElement;
        public SchemeElementViewModel SelectedElement
        {
            get { return _selectedElement; }
            set
            {
                if (_selectedElement == value)
                {
                    return;
                }
                _selectedElement = value;
                NotifyOfPropertyChange(() => SelectedElement);
            }
        }

        public PropertiesTabsViewModel PropertiesTabs { get; private set; }

        private double _schemeWidth;
        public double SchemeWidth
        {
            get { return _schemeWidth; }
            set
            {
                if (_schemeWidth.Equals(value))
                {
                    return;
                }
                _schemeWidth = value;
                NotifyOfPropertyChange(() => SchemeWidth);
            }
        }

        private double _schemeHeight;
        public double SchemeHeight
        {
            get { return _schemeHeight; }
            set
            {
                if (_schemeHeight.Equals(value))
                {
                    return;
                }
                _schemeHeight = value;
                NotifyOfPropertyChange(() => SchemeHeight);
            }
        }

        private bool _isReadOnly;
        /// <summary>
        /// Switching to read-only sets the toolbox to NoTool so no creation tool stays selected.
        /// The full-size manager is then set to the opposite state: read-only means not full-sized
        /// and enabled, while editable means full-sized and disabled. IsEditable is notified as
        /// well because its value is derived from _isReadOnly.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly == value)
                {
                    return;
                }
                _isReadOnly = value;
                if (_isReadOnly)
                {
                    Toolbox.SelectedItem = ToolboxItem.NoTool;
                }
                if (FullSizeManager != null)
                {
                    FullSizeManager.IsFullSized = !IsReadOnly;
                    FullSizeManager.IsEnabled = IsReadOnly;
                }
                NotifyOfPropertyChange(() => IsReadOnly);
                NotifyOfPropertyChange(() => IsEditable);
            }
        }

        private bool _isDirty;
        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                if (_isDirty == value)
                {
                    return;
                }
                _isDirty = value;
                NotifyOfPropertyChange(() => IsDirty);
            }
        }
        
        /// <summary>
        /// These three commands resolve ISchemeEditorPart from the container on each call and await
        /// its operation.
        /// </summary>
        public async Task CloseEditMode()
        {
            await IoC.Get<ISchemeEditorPart>().Close();
        }

        public async Task Save()
        {
            await IoC.Get<ISchemeEditorPart>().Save();
        }

        public async Task TraceModeling()
        {
            await IoC.Get<ISchemeEditorPart>().GenerateSor();
        }

        /// <summary>
        /// Elements wraps _elements, so changes made to _elements show up in Elements. Each add,
        /// remove or reset therefore requests a topology event and refreshes IsEmpty.
        /// </summary>
        private void InitElements()
        {
            _elements = new ObservableCollection<SchemeElementViewModel>();
            Elements = new ReadOnlyObservableCollection<SchemeElementViewModel>(_elements);
            _elements.CollectionChanged += (sender, args) =>
                                           {
                                               RaiseTopologyChangedEvent();
                                               NotifyOfPropertyChange(() => IsEmpty);
                                           };
        }

        /// <summary>
        /// Allowed only on an editable, empty scheme. Returns null when the toolbox has NoTool
        /// selected.
        /// </summary>
        public EquipmentViewModel AddFirstEquipment()
        {
            if (!IsEditable)
            {
                throw new InvalidOperationException("Scheme is not in edit mode");
            }
            if (Elements.Any())
            {
                throw new InvalidOperationException("The scheme is not empty");
            }

            return CreateSelectedToolboxItemWithDefinedWavelengths();
        }

        /// <summary>
        /// When the OTDR tool is selected and an OTDR already exists, that OTDR is moved instead of
        /// a new one being created. If it is already attached to this connection, it is returned
        /// unchanged. Otherwise the new or moved equipment is placed as the connection's source and
        /// then selected. The method returns null when the toolbox selection creates nothing.
        /// </summary>
        public EquipmentViewModel InsertEquipmentBefore(ConnectionViewModel connection)
        {
            if (!IsEditable)
            {
                throw new InvalidOperationException("Scheme is not in edit mode");
            }
            if (connection == null)
            {
                throw new ArgumentNullException();
            }

            EquipmentViewModel equipmentToInsert = GetEquipmentToMove();

            if (equipmentToInsert != null)
            {
                if (equipmentToInsert.Connections.Contains(connection))
                {
                    return equipmentToInsert;
                }
                // The moved OTDR is cut loose from its current place before it is inserted again.
                equipmentToInsert.Disconnect();
            }
            else
            {
                equipmentToInsert = CreateSelectedToolboxItemWithDefinedWavelengths();
                if (equipmentToInsert == null)
                {
                    return null;
                }
            }

            InsertBefore(connection, equipmentToInsert);
            // The direction check runs after InsertBefore so that it sees the OTDR's new
            // neighbours.
            OnInserted(equipmentToInsert);

            SelectedElement = equipmentToInsert;

            return equipmentToInsert;
        }

        /// <summary>
        /// The selection is cleared first, so SelectedElement never points at equipment that has
        /// been removed.
        /// </summary>
        public void RemoveEquipment(EquipmentViewModel equipment)
        {
            if (!IsEditable)
            {
                throw new InvalidOperationException("Scheme is not in edit mode");
            }

            if (SelectedElement == equipment)
            {
                SelectedElement = null;
            }
            equipment.Remove();
        }

        /// <summary>
        /// When more than one Custom element lacks the wavelength, the user is asked whether to add
        /// it to all of them. For example, if three Custom elements lack 1625, answering yes adds
        /// 1625 to all three and returns. Answering no, or having at most one such element, adds
        /// the wavelength only to addToMe.
        /// </summary>
        public async Task AddWavelengthParametersUi<TWavelengthParametersVm>(WavelengthParameterizedViewModel<TWavelengthParametersVm> addToMe, double wavelength) where TWavelengthParametersVm : WavelengthParametersViewModel
        {
            List<WavelengthParameterizedViewModel> equpmentsWithoutWavelen = GetCustomEquipmentWithoutWavelength(wavelength);
            if (equpmentsWithoutWavelen.Count > 1)
            {
                if (await IoC.Get<ISchemeEditorPart>().AskAddWavelengthToAllElements(wavelength))
                {
                    foreach (WavelengthParameterizedViewModel x in equpmentsWithoutWavelen)
                    {
                        x.AddWavelengthParameters(new []{wavelength});
                    }
                    return;
                }

            }
            addToMe.AddWavelengthParameters(wavelength);
        }
        /// <summary>
        /// Matches only elements whose SelectedType is exactly "Custom" and whose Wavelengths do
        /// not yet contain the value.
        /// </summary>
        private List<WavelengthParameterizedViewModel> GetCustomEquipmentWithoutWavelength(double wavelength)
        {
            return Equipment
                .OfType<WavelengthParameterizedViewModel>()
                .Where(x => x.SelectedType == "Custom")
                .Where(x => !x.Wavelengths.Contains(wavelength))
                .ToList();
        }

        /// <summary>
        /// Returns the wavelengths shared by every wavelength-parameterized equipment. For example,
        /// {1310, 1550} and {1550, 1625} give {1550}. Aggregate without a seed throws on an empty
        /// sequence, so the count check returns an empty array first. With a single element, its
        /// wavelengths are returned as they are.
        /// </summary>
        public double[] GetDefinedWavelengths()
        {
            var equipments = Equipment.OfType<WavelengthParameterizedViewModel>().ToList();
            if (equipments.Count == 0)
                return new double[] {};
            return equipments
                     .Select(x => x.Wavelengths)
                     .Aggregate((x, y) => x.Intersect(y))
                     .ToArray();
        }
        
        /// <summary>
        /// Same intersection, leaving out one element, but the result is lazy and is computed
        /// against the Wavelengths collections only when enumerated. With one remaining element,
        /// that element's own Wavelengths sequence is returned.
        /// </summary>
        public IEnumerable<double> GetDefinedWavelengthsExclude(WavelengthParameterizedViewModel exclude)
        {
            var equipments = Equipment
                             .OfType<WavelengthParameterizedViewModel>()
                             .Where(x => x != exclude)
                             .ToList();
            if (equipments.Count == 0)
                return new double[] {};
            return equipments
                     .Select(x => x.Wavelengths)
                     .Aggregate((x, y) => x.Intersect(y));
        }

        /// <summary>
        /// An OTDR is reused only when the OTDR tool is selected. SingleOrDefault throws if the
        /// scheme holds more than one OTDR.
        /// </summary>
        private EquipmentViewModel GetEquipmentToMove()
        {
            if (Toolbox.SelectedItem != ToolboxItem.Otdr)
            {
                return null;
            }
            return Elements.OfType<OtdrViewModel>().SingleOrDefault();
        }

        /// <summary>
        /// Whatever DisconnectFromSource returns, when not null, becomes connected to the inserted
        /// equipment as its destination. The connection then takes the inserted equipment, on its
        /// default port, as its new source, placing the equipment between the old source and the
        /// connection.
        /// </summary>
        private static void InsertBefore(ConnectionViewModel connection, EquipmentViewModel equipmentToInsert)
        {
            connection
                .DisconnectFromSource()
                ?.ConnectToDestination(equipmentToInsert);
            connection.ConnectToSource(equipmentToInsert, equipmentToInsert.GetDefaultPort());
        }

        /// <summary>
        /// Only OTDRs get a direction. With incoming equipment only, IsInvertedDirection becomes
        /// true; with outgoing only, it becomes false. With both or neither, the XOR is false and
        /// the flag is left alone. SingleOrDefault throws if the OTDR has more than one outgoing
        /// equipment.
        /// </summary>
        private static void OnInserted(EquipmentViewModel equipment)
        {
            var otdr = equipment as OtdrViewModel;
            if (otdr == null)
            {
                return;
            }

            bool hasIncomingEquipment = otdr.IncomingEquipment != null;
            bool hasOutgoingEquipments = otdr.OutgoingEquipments.SingleOrDefault() != null;
            if (hasIncomingEquipment ^ hasOutgoingEquipments)
            {
                otdr.IsInvertedDirection = hasIncomingEquipment;
            }
        }

        /// <summary>
        /// Equipment that is not wavelength-parameterized is returned untouched. The same instance
        /// is returned so calls can be chained.
        /// </summary>
        public static EquipmentViewModel FillWavelengths(EquipmentViewModel equipment, IEnumerable<double> definedWavelengths)
        {
            (equipment as WavelengthParameterizedViewModel)?.AddWavelengthParameters(definedWavelengths);
            return equipment;
        }

        private EquipmentViewModel CreateSelectedToolboxItemWithDefinedWavelengths()
        {
            List<double> definedWavelengths = GetDefinedWavelengths().ToList();
            return CreateSelectedToolboxItem(definedWavelengths);
        }

        /// <summary>
        /// When a standard fiber or connector catalog is available, the new element gets its type
        /// from the catalog and is not filled with the scheme's wavelengths. Otherwise it receives
        /// the defined wavelengths. A patchcord is a fiber with Length set to 0.005, and the
        /// element returned is what Initialize returns. Toolbox items not listed throw
        /// NotSupportedException.
        /// </summary>
        private EquipmentViewModel CreateSelectedToolboxItem(IEnumerable<double> definedWavelengths)
        {
            Func<FiberViewModel> createFiber = () =>
                                   {
                                       var v = FiberViewModel.CreateDefault(this);
                                       if (SchemeViewModelProvider.StandardFibers.Any())
                                       {
                                           SchemeViewModelProvider.SetFiberTypes(v);
                                           v.SelectedType = "Corning® SMF-28e+";
                                       }
                                       else
                                       {
                                           FillWavelengths(v, definedWavelengths);
                                       }

                                       return v;
                                   };
            Func<string, ConnectorViewModel> createConnector = connectorType =>
                                                  {
                                                      var v = ConnectorViewModel.CreateDefault(this);
                                                      if (SchemeViewModelProvider.StandardConnectors.Any())
                                                      {
                                                          SchemeViewModelProvider.SetConnectorTypes(v);
                                                          v.SelectedType = connectorType;
                                                      }
                                                      else
                                                      {
                                                          FillWavelengths(v, definedWavelengths);
                                                      }

                                                      return v;
                                                  };
            switch (Toolbox.SelectedItem)
            {
                case ToolboxItem.NoTool:
                    return null;
                case ToolboxItem.Fiber:
                    return createFiber();
                case ToolboxItem.Patchcord:
                    FiberViewModel patchcord = createFiber();
                    patchcord.Length = 0.005;
                    return patchcord.Initialize();
                case ToolboxItem.Connector:
                    return createConnector("APC SM");
                case ToolboxItem.ConnectorWithReflection:
                    return createConnector("UPC SM");
                case ToolboxItem.MultipleConnector:
                    return createConnector("Coupler 1:N SM");
                case ToolboxItem.Otdr:
                    return FillWavelengths(OtdrViewModel.CreateDefault(this), definedWavelengths);
                default:
                    throw new NotSupportedException("Type is currently not supported (only Connector, Fiber, Otdr).");
            }
        }

        /// <summary>
        /// Gives subclasses the same mutable collection that backs Elements, so their adds and
        /// removes still trigger the topology event and the IsEmpty refresh. The field is read when
        /// the accessor is constructed, so an accessor built before InitElements ran would hold
        /// null.
        /// </summary>
        public abstract class SchemeElementsAccessor : PropertyChangedBase
        {
            protected readonly ObservableCollection<SchemeElementViewModel> SchemeElements;

            protected SchemeElementsAccessor(SchemeViewModel scheme)
            {
                SchemeElements = scheme._elements;
            }
        }
    }
}
