/*
 * Models a link between two pieces of equipment in a scheme, where either end may be empty (an
 * open connection) and the source end can name a zero-based outgoing port. Each end is changed
 * only through private setters, which move the OTDR direction subscription, recompute the left and
 * right optical flags and ask the scheme to raise its topology-changed event. ConnectToSource and
 * ConnectToDestination take over the target equipment's placeholder open connection and remove it.
 * The Disconnect methods clear an end here and hand back a new open connection that keeps the
 * detached end. Validity comes from the exact runtime types of both ends and the OTDR direction,
 * and the insert command follows the toolbox selection.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using JetBrains.Annotations;
using SchemeEditor.Infrastucture;

namespace SchemeEditor.ViewModels
{
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class ConnectionViewModel : SchemeElementViewModel
    {

        private EquipmentViewModel _source;
        private EquipmentViewModel _destination;
        /// <summary>
        /// Zero-based index of the source's outgoing port; null is a distinct value that
        /// ConnectToSource matches against outgoing connections whose port is also null.
        /// </summary>
        private int? _sourcePort;

        public EquipmentViewModel Source
        {
            get { return _source; }
            private set
            {
                if (_source == value)
                {
                    return;
                }

                // The subscription moves before the field is stored, so direction changes reach
                // this connection only from the OTDR currently attached; non-OTDR or null ends
                // become null through the cast and are skipped.
                UpdateOtdrSubscription(_source as OtdrViewModel, value as OtdrViewModel);

                _source = value;
                OnConnectionTopologyChanged();
                // Of the two ends, only the source setter re-evaluates CanInsertEquipment.
                UpdateCanAddNewEquipment();
            }
        }

        public EquipmentViewModel Destination
        {
            get { return _destination; }
            private set
            {
                if (_destination == value)
                {
                    return;
                }

                UpdateOtdrSubscription(_destination as OtdrViewModel, value as OtdrViewModel);

                _destination = value;
                OnConnectionTopologyChanged();
            }
        }

        public int? SourcePort
        {
            get { return _sourcePort; }
            private set
            {
                if (_sourcePort == value)
                {
                    return;
                }
                _sourcePort = value;
                // HumanReadableSourcePort is derived from SourcePort and has no setter of its own,
                // so its change is raised here.
                NotifyOfPropertyChange(() => HumanReadableSourcePort);
                OnConnectionTopologyChanged();
            }
        }

        public int? HumanReadableSourcePort
        {
            // Shifts the port to one-based for display: port 0 shows as 1, port 3 as 4, and null
            // stays null.
            get { return SourcePort == null ? (int?)null : SourcePort + 1; }
        }

        public bool IsOpen
        {
            get
            {
                return Source == null || Destination == null;
            }
        }


        private bool _canInsertEquipment;
        public bool CanInsertEquipment
        {
            get { return _canInsertEquipment; }
            private set
            {
                if (_canInsertEquipment == value)
                {
                    return;
                }
                _canInsertEquipment = value;
                NotifyOfPropertyChange(() => CanInsertEquipment);
            }
        }

        /// <summary>
        /// Acts only while a toolbox tool other than NoTool is selected; otherwise the call does
        /// nothing.
        /// </summary>
        public void InsertEquipment()
        {
            if (CanInsertEquipment)
            {
                SchemeViewModel.InsertEquipmentBefore(this);
            }
        }

        /// <summary>
        /// One subscriber serves both ends, so an OTDR at each end is watched at the same time.
        /// </summary>
        private readonly PropertyChangedSubscriber<OtdrViewModel> _otdrSubscriber = new PropertyChangedSubscriber<OtdrViewModel>();

        public ConnectionViewModel(SchemeViewModel scheme)
            : base(scheme)
        {
            UpdateCanAddNewEquipment();
            ToolboxSubscriber.AddSubscription(t => t.SelectedItem, t => UpdateCanAddNewEquipment());
            // When an attached OTDR flips direction, every connection of that OTDR is revalidated,
            // because validity depends on the direction; this connection's optical flags are then
            // recomputed.
            _otdrSubscriber.AddSubscription(otdr => otdr.IsInvertedDirection, otdr =>
                                                                  {
                                                                      foreach (var c in otdr.Connections)
                                                                      {
                                                                          c.UpdateIsValid();
                                                                      }
                                                                      UpdateHasOpticalConnection();
                                                                  }
                                            );
        }

        /// <summary>
        /// The object initializer runs the private setter, so the new connection subscribes and
        /// raises the topology event like any other change.
        /// </summary>
        public static ConnectionViewModel CreateOpenIncomingConnection(
            EquipmentViewModel equipment)
        {
            return new ConnectionViewModel(equipment.SchemeViewModel) { Destination = equipment };
        }

        public static ConnectionViewModel CreateOpenOutgoingConnection(
            EquipmentViewModel equipment,
            int? port = null)
        {
            return new ConnectionViewModel(equipment.SchemeViewModel) { Source = equipment, SourcePort = port };
        }

        /// <summary>
        /// DisconnectFromSource clears the source here, and Remove then clears the destination
        /// before the base removal.
        /// </summary>
        public void DisconnectFromSourceAndRemove()
        {
            DisconnectFromSource();
            Remove();
        }

        public void DisconnectFromDestinationAndRemove()
        {
            DisconnectFromDestination();
            Remove();
        }

        /// <summary>
        /// Returns null when there is no source. Otherwise this connection becomes open on the
        /// left, and a fresh connection carrying the old source and port is returned: A(port 2)→B
        /// becomes open→B plus a new A(port 2)→open.
        /// </summary>
        public ConnectionViewModel DisconnectFromSource()
        {
            if (Source == null)
            {
                return null;
            }
            var source = Source;
            var sourcePort = SourcePort;
            // Each of these two assignments raises its own topology-changed event when its value
            // changes.
            Source = null;
            SourcePort = null;
            return new ConnectionViewModel(SchemeViewModel) { Source = source, SourcePort = sourcePort };
        }

        public ConnectionViewModel DisconnectFromDestination()
        {
            if (Destination == null)
            {
                return null;
            }
            var destination = Destination;
            Destination = null;
            return new ConnectionViewModel(SchemeViewModel) { Destination = destination };
        }

        /// <summary>
        /// Throws InvalidOperationException if a source is already set, and ArgumentNullException
        /// for a null source.
        /// </summary>
        public void ConnectToSource(EquipmentViewModel source, int? port = null)
        {
            if (Source != null)
            {
                throw new InvalidOperationException("Could not connect to source, since already connected");
            }

            if (source == null)
            {
                throw new ArgumentNullException();
            }

            // Single throws unless exactly one outgoing connection of the source has this port, so
            // a missing or duplicated port fails here.
            var emptyConnection =
                source.OutgoingConnections.Single(c => c.SourcePort == port);

            if (emptyConnection.Destination != null)
            {
                throw new ArgumentException("Could not connect to source, since it's outgoing port is already busy");
            }

            // The placeholder is removed before this connection takes the source and port over.
            emptyConnection.Remove();
            Source = source;
            SourcePort = port;
        }

        public void ConnectToDestination(EquipmentViewModel destination)
        {
            if (Destination != null)
            {
                throw new InvalidOperationException("Could not connect to destination, since already connected");
            }

            if (destination == null)
            {
                throw new ArgumentNullException();
            }

            // A null incoming connection means the destination has no incoming port.
            var emptyConnection = destination.IncomingConnection;
            if (emptyConnection == null)
            {
                throw new ArgumentException("Could not connect to destination, since it has no incoming ports");
            }

            if (emptyConnection.Source != null)
            {
                throw new ArgumentException("Could not connect to destination, since it's incoming port is already busy");
            }

            emptyConnection.Remove();
            Destination = destination;
        }

        /// <summary>
        /// Both ends are cleared first, so OTDR subscriptions are dropped and topology events are
        /// raised before the base removal.
        /// </summary>
        public override void Remove()
        {
            Source = null;
            Destination = null;
            base.Remove();
        }

        internal void UpdateHasOpticalConnection()
        {
            HasOpticalConnectionOnTheLeft = HasOpticalConnection(Source, isSource: true);
            HasOpticalConnectionOnTheRight = HasOpticalConnection(Destination, isSource: false);
        }

        /// <summary>
        /// A null end gives false, and any non-OTDR end gives true. For an OTDR the result is
        /// isSource XOR inverted: a non-inverted OTDR gives true as source and false as
        /// destination, and inverting it swaps both.
        /// </summary>
        private static bool HasOpticalConnection(EquipmentViewModel equipment, bool isSource)
        {
            if (equipment == null)
                return false;
            var otdr = equipment as OtdrViewModel;
            if (otdr == null)
                return true;
            return isSource ^ otdr.IsInvertedDirection;
        }

        private void OnConnectionTopologyChanged()
        {
            var scheme = SchemeViewModel;
            UpdateHasOpticalConnection();
            // The optical flags are still updated without a scheme; only the topology event is
            // skipped.
            if (scheme == null)
            {
                return;
            }
            scheme.RaiseTopologyChangedEvent();
        }

        private bool _hasOpticalConnectionOnTheLeft;

        public bool HasOpticalConnectionOnTheLeft
        {
            get { return _hasOpticalConnectionOnTheLeft; }
            set
            {
                if (_hasOpticalConnectionOnTheLeft == value)
                {
                    return;
                }
                _hasOpticalConnectionOnTheLeft = value;
                NotifyOfPropertyChange(() => HasOpticalConnectionOnTheLeft);
            }
        }

        private bool _hasOpticalConnectionOnTheRight;

        public bool HasOpticalConnectionOnTheRight
        {
            get { return _hasOpticalConnectionOnTheRight; }
            set
            {
                if (_hasOpticalConnectionOnTheRight == value)
                {
                    return;
                }
                _hasOpticalConnectionOnTheRight = value;
                NotifyOfPropertyChange(() => HasOpticalConnectionOnTheRight);
            }
        }

        private void UpdateCanAddNewEquipment()
        {
            // Called from the constructor too, so SchemeViewModel and its Toolbox must already be
            // set by the base constructor.
            CanInsertEquipment = SchemeViewModel.Toolbox.SelectedItem != ToolboxItem.NoTool;
        }

        private bool _isValid = true;

        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                if (_isValid == value)
                {
                    return;
                }
                _isValid = value;
                NotifyOfPropertyChange(() => IsValid);
            }
        }

        public void UpdateIsValid()
        {
            IsValid = !IsInvalidConnection();
        }

        /// <summary>
        /// An open connection is never invalid. Both ends of the same runtime type are invalid. A
        /// non-inverted OTDR source is invalid unless the destination is a fiber, and an inverted
        /// OTDR destination is invalid unless the source is a fiber. Every other pairing is valid:
        /// for example, a non-inverted OTDR to a fiber passes.
        /// </summary>
        private bool IsInvalidConnection()
        {
            if (Source == null)
            {
                return false;
            }
            if (Destination == null)
            {
                return false;
            }
            var connectedEquipments = new [] { Source, Destination };
            // GetType compares exact types, so two different subclasses of a common base count as
            // different.
            if (connectedEquipments[0].GetType() == connectedEquipments[1].GetType())
            {
                return true;
            }
            if (connectedEquipments[0].GetType() == typeof (OtdrViewModel))
            {
                return !((OtdrViewModel) connectedEquipments[0]).IsInvertedDirection && 
                    connectedEquipments[1].GetType() != typeof(FiberViewModel);
            }

            return connectedEquipments[1].GetType() == typeof(OtdrViewModel) && 
                ((OtdrViewModel)connectedEquipments[1]).IsInvertedDirection && 
                    connectedEquipments[0].GetType() != typeof (FiberViewModel);
        }

        /// <summary>
        /// Either argument may be null: an end that was or becomes something other than an OTDR
        /// arrives here as null.
        /// </summary>
        private void UpdateOtdrSubscription(OtdrViewModel from, OtdrViewModel to)
        {
            if (from != null)
            {
                _otdrSubscriber.Unsubscribe(from);
            }

            if (to != null)
            {
                _otdrSubscriber.Subscribe(to);
            }
        }
    }
}
