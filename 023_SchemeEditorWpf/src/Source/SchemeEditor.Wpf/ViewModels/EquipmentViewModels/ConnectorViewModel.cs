/*
 * Models a connector in the scheme editor: a device with a configurable number of output ports and
 * a per-wavelength parameter set, chosen either freely ("Custom") or from a standard connector
 * type. Changing the port count creates or removes outgoing connections so that there is one per
 * port, and it refuses any count that would cut off a connected port. Choosing a standard type
 * replaces the wavelength parameters and sets the port count through the text parameter view
 * model, which feeds NumberOfOutputPorts through a subscription made in Initialize. Topology
 * changes recount busy ports and re-evaluate which standard types still fit the connected ports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using SchemeEditor.Infrastucture;
using SchemeEditor.Infrastucture.Mapping;
using Languages;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;
using SchemeEditor.Wpf.ViewModels;
using SchemeEditorShared.V2;

namespace SchemeEditor.ViewModels
{
    public class ConnectorViewModel: WavelengthParameterizedViewModel<ConnectorWavelengthParametersViewModel>, IDisposable
    {
        private IDisposable[] _subscriptions;

        private string _name;
        [Persistent]
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;
                _name = value;
                NotifyOfPropertyChange(() => Name);
            }
        }

        private double _distance;
        public double Distance
        {
            get { return _distance; }
            internal set
            {
                if (_distance.Equals(value)) return;
                _distance = value;
                NotifyOfPropertyChange(() => Distance);
            }
        }

        /// <summary>
        /// Type entries for the selector. Assigning a different list immediately recomputes which
        /// entries are enabled.
        /// </summary>
        private List<ConnectorTypeViewModel> _types;

        public List<ConnectorTypeViewModel> Types
        {
            get { return _types; }
            set
            {
                if (ReferenceEquals(_types, value)) return;
                _types = value;
                UpdateEnabledTypes();
            }
        }

        /// <summary>
        /// Highest connected source port seen by the last UpdateEnabledTypes call. When the new
        /// value equals it, the recomputation is skipped.
        /// </summary>
        private int? _cachedMaxUsedPortIndex;

        /// <summary>
        /// Updates the IsEnabled property of each ConnectorTypeViewModel instance in <see cref="Types"/> collection.
        /// </summary>
        private void UpdateEnabledTypes()
        {
            if (_types == null) return;
            if (!_types.Any()) return;

            var outgoingConnections = OutgoingConnections.ToList();
            // Max over a nullable selector yields null when no connection has a destination, and
            // then every standard type stays enabled.
            var maxUsedPortIndex = outgoingConnections
                .Where(c => c.Destination != null) // Note: there may be connections with port index > N, but with no Destination. Ignore them.
                .Max(c => c.SourcePort);

            if (_cachedMaxUsedPortIndex == maxUsedPortIndex) return;
            _cachedMaxUsedPortIndex = maxUsedPortIndex;

            // A type fits only if it has more ports than the highest used index. For example, a
            // used index of 2 enables only types with at least 3 output ports.
            var enabledTypes = SchemeViewModelProvider.StandardConnectors
                .Where(x => maxUsedPortIndex == null || maxUsedPortIndex < x.NumberOfOutputPorts).ToList();

            // "Custom" is never disabled here, because it has no fixed port count.
            foreach (var type in _types.Where(x => x.Name != "Custom"))
            {
                type.IsEnabled = enabledTypes.Any(x => x.SelectedType == type.Name);
            }
        }

        private string _selectedType = "Custom";
        public override string SelectedType
        {
            get { return _selectedType; }
            set
            {
                if (_selectedType == value) return;
                _selectedType = value;
                // Runs before the notifications, so listeners of SelectedType already see the
                // replaced parameters and port count.
                ApplySelectedType();
                NotifyOfPropertyChange(() => SelectedType);
                NotifyOfPropertyChange(() => IsEditable);
                NotifyOfPropertyChange(() => IsSinglePortWithReflection);
            }
        }

        private void ApplySelectedType()
        {
            if (Types == null) return;
            if (!Types.Any()) return;
            if (string.IsNullOrEmpty(SelectedType)) return;

            // Iterates over a copy because RemoveSelectedWavelength changes Parameters during the
            // loop. Each parameter is selected first because removal works on the current
            // selection.
            foreach (var parameter in Parameters.ToList())
            {
                SelectedWavelengthParameters = parameter;
                RemoveSelectedWavelength();
            }

            SchemeViewModel.IsDirty = true;
            if (SelectedType == "Custom")
            {
                // Custom starts from the scheme's wavelengths, leaving out those that
                // GetDefinedWavelengthsExclude returns for this connector.
                var wavelengthsToExclude = SchemeViewModel.GetDefinedWavelengthsExclude(this);
                SchemeViewModel.FillWavelengths(this, wavelengthsToExclude);
                return;
            }

            // Single throws if no standard connector or more than one has this type name.
            var connector = SchemeViewModelProvider.StandardConnectors.Single(x => x.SelectedType == SelectedType);
            // The port count is set through the text view model, not directly. It reaches
            // NumberOfOutputPorts only through the handler registered in Initialize.
            NumberOfOutputPortsViewModel.StringValue = connector.NumberOfOutputPorts.ToString();
            ChildSchemeToViewModelMappingProfile.MapWavelengthParameters(connector.Parameters, this);
        }

        public bool IsEditable
        {
            get { return SchemeViewModel.IsEditable && SelectedType == "Custom"; }
        }

        private int _numberOfOutputPorts;
        [Persistent]
        public int NumberOfOutputPorts
        {
            get { return _numberOfOutputPorts; }
            set
            {
                if (_numberOfOutputPorts == value) return;
                if (SchemeViewModel != null)
                {
                    // do not update for designer or before initialization
                    UpdateOutgoingConnections(value);
                }
                _numberOfOutputPorts = value;
                UpdateIcons();
                NotifyOfPropertyChange(() => NumberOfOutputPorts);
            }
        }

        /// <summary>
        /// Is used for the UI binding of the NumberOfOutputPorts property.
        /// </summary>
        private SimpleParameterViewModel _numberOfOutputPortsViewModel;
        public SimpleParameterViewModel NumberOfOutputPortsViewModel
        {
            get { return _numberOfOutputPortsViewModel; }
            set
            {
                if (ReferenceEquals(_numberOfOutputPortsViewModel, value)) return;
                _numberOfOutputPortsViewModel = value;
                NotifyOfPropertyChange(() => NumberOfOutputPortsViewModel);
            }
        }

        public bool IsMultiplePort
        {
            get { return NumberOfOutputPorts > 1; }
        }

        public bool IsSinglePort
        {
            get
            {
                // "APC SM" always counts as single-port without reflection, whatever its port
                // count or reflectance values.
                if (SelectedType == "APC SM") return true;
                return NumberOfOutputPorts == 1 && !HasAnyReflection();
            }
        }

        public bool IsSinglePortWithReflection
        {
            get {
                if (SelectedType == "APC SM") return false;
                return NumberOfOutputPorts == 1 && HasAnyReflection();
            }
        }

        private int _numberOfBusyOutputPorts;
        public int NumberOfBusyOutputPorts
        {
            get { return _numberOfBusyOutputPorts; }
            private set
            {
                if (_numberOfBusyOutputPorts == value) return;
                _numberOfBusyOutputPorts = value;
                NotifyOfPropertyChange(() => NumberOfBusyOutputPorts);
            }
        }

        public ConnectorViewModel(SchemeViewModel scheme)
            : base(scheme)
        {
            ConnectionViewModel.CreateOpenIncomingConnection(this);
            // The field starts at 0, so this assignment always runs the setter. It creates the
            // port-0 connection once SchemeViewModel is set.
            NumberOfOutputPorts = 1;
        }

        /// <summary>
        /// Performs post construction initilization
        /// </summary>
        public ConnectorViewModel Initialize()
        {
            NumberOfOutputPortsViewModel = new SimpleParameterViewModel
            {
                ParameterName = nameof(NumberOfOutputPorts),
                StringValue = NumberOfOutputPorts.ToString(CultureInfo.InvariantCulture),
                IsValid = s => SimpleParameterViewModel.IsPositiveInt(s),
                WhyNotValid = s => SimpleParameterViewModel.WhyNotPositiveInt(s),
            };
            _subscriptions = new IDisposable[]
            {
                CompositionObserver.TrackProp(NumberOfOutputPortsViewModel).RegisterHandler(p => p.StringValue, p =>
                {
                    // Invalid text is ignored, so NumberOfOutputPorts keeps its last valid value.
                    if (p.HasErrors) return;
                    NumberOfOutputPorts = SimpleParameterViewModel.GetInt(p.StringValue);
                }),
                CollectionTracker.Track(Parameters)
                    .WatchItemPropertyOrCollectionChangeNotifyPerItem(item => item.HasReflectanceValue, item => UpdateIcons())
            };

            return this;
        }

        public void Dispose()
        {
            // Safe to call repeatedly or before Initialize, because the array is nulled after
            // disposal.
            if (_subscriptions == null) return;
            foreach (var subscription in _subscriptions)
            {
                subscription.Dispose();
            }
            _subscriptions = null;
        }

        private void UpdateOutgoingConnections(int newPortCount)
        {
            var currentConnections = OutgoingConnections.ToList();
            // The cast makes Max return null for an empty sequence, and comparisons with null are
            // false, so an unconnected connector accepts any count.
            var maxUsedPortIndex = currentConnections
                .Where(c => c.Destination != null) // Note: there may be connections with port index > N, but with no Destination. Ignore them.
                .Max(c => (int?)c.SourcePort);

            // For example, with ports 0 and 3 connected, a new count of 3 throws because index 3
            // would no longer exist. Single throws if two connections share that port.
            if (maxUsedPortIndex >= newPortCount)
                throw new ValidationException(
                    string.Format("Must be not less then the last connected port index: {0}",
                    currentConnections.Single(c => c.SourcePort == maxUsedPortIndex).HumanReadableSourcePort));

            if (currentConnections.Count < newPortCount)
            {
                // New ports are numbered from the current connection count upward. For example, 2
                // connections and a new count of 4 create open ports 2 and 3.
                for (int i = currentConnections.Count; i < newPortCount; ++i)
                {
                    ConnectionViewModel.CreateOpenOutgoingConnection(this, i);
                }
            }
            else if (currentConnections.Count > newPortCount)
            {
                // Only unconnected connections can reach this point, because connected ones at
                // these indices already caused the throw above.
                foreach (var connection in currentConnections.Where(connection => connection.SourcePort >= newPortCount))
                {
                    connection.DisconnectFromDestinationAndRemove();
                }
                currentConnections.Sort((a, b) => (a.SourcePort - b.SourcePort).Value);
            }
        }

        private bool HasAnyReflection()
        {
            return Parameters.Any(parameter => parameter.HasReflectanceValue);
        }

        private void UpdateIcons()
        {
            // Raises change notifications for the port count and all three icon flags, because
            // they all depend on the port count and on reflectance.
            NotifyOfPropertyChange(() => NumberOfOutputPorts);
            NotifyOfPropertyChange(() => IsMultiplePort);
            NotifyOfPropertyChange(() => IsSinglePort);
            NotifyOfPropertyChange(() => IsSinglePortWithReflection);
        }

        public static ConnectorViewModel CreateDefault(SchemeViewModel scheme)
        {
            return new ConnectorViewModel(scheme)
            {
                Name = Strings.IDS_Connector,
                NumberOfOutputPorts = 1,
            }.Initialize();
        }

        /// <summary>
        /// New connections attach to the first output port.
        /// </summary>
        internal override int? GetDefaultPort() { return 0; }

        protected override void OnSchemeTopologyChanged(object sender, EventArgs args)
        {
            base.OnSchemeTopologyChanged(sender, args);
            // Busy ports are counted as outgoing equipment reached through this connector.
            NumberOfBusyOutputPorts = OutgoingEquipments.Count();
            // Connections may have gained or lost destinations, which changes the highest used
            // port and so which standard types fit.
            UpdateEnabledTypes();
        }
    }
}
