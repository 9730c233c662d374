/*
 * Treats a piece of equipment in the scheme as a node whose links are never stored on it but found
 * each time by querying the scheme's Connections. The incoming link is the one whose Destination
 * is this node, and outgoing links are those whose Source is this node, ordered by SourcePort.
 * Disconnect takes the node out of its chain and reattaches the upstream equipment to the first
 * downstream one, and Remove does this before deleting every attached connection. CanRemove is
 * refreshed whenever the scheme's element collection changes, and RemoveConnections refuses to run
 * while it is false.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;

namespace SchemeEditor.ViewModels
{
    public abstract class EquipmentViewModel : SchemeElementViewModel
    {
        private bool _canRemove;
        public bool CanRemove
        {
            get { return _canRemove; }
            private set
            {
                if (_canRemove == value) return;
                _canRemove = value;
                NotifyOfPropertyChange(() => CanRemove);
            }
        }

        public override void Remove() {
            RemoveConnections();
            base.Remove();
        }

        public void RemoveConnections()
        {
            // Remove also depends on this check, since it calls RemoveConnections first.
            if (!CanRemove) throw new InvalidOperationException("Equipment cannot be removed");

            Disconnect();
            // The lazy sequence is copied first, so removing connections cannot change the
            // collection it is read from while the loop runs.
            foreach (var connection in Connections.ToList())
            {
                connection.Remove();
            }
        }

        public void Disconnect()
        {
            // Only one downstream piece can be reattached to the source, so a node with a
            // connected input and outputs to both A and B throws here.
            if (!IncomingConnection.IsOpen /* Incoming connection is connected */ && 
                OutgoingConnections.Count(c => !c.IsOpen) > 1 /* More than 1 outgoing connection */)
            {
                throw new InvalidOperationException("Cannot disconnect an equipment with more than 2 connections");
            }

            // These values are read before the disconnect calls below, which change the
            // connections they are derived from; port stays null when nothing feeds this node.
            var incomingEquipment = IncomingEquipment;
            int? port = incomingEquipment != null ? IncomingConnection.SourcePort : null;
            // OutgoingConnections is ordered by SourcePort, so this is the connected destination
            // on the lowest port.
            var destination = OutgoingEquipments.FirstOrDefault();

            IncomingConnection.DisconnectFromSource();

            foreach (var connectionViewModel in OutgoingConnections)
            {
                connectionViewModel.DisconnectFromDestination();
            }

            if (incomingEquipment != null && destination != null)
            {
                // The destination takes over this node's upstream equipment and port, so the chain
                // stays joined without it.
                destination.IncomingConnection.ConnectToSource(incomingEquipment, port);
            }
        }

        protected EquipmentViewModel(SchemeViewModel scheme)
            : base(scheme)
        {
        }

        public ConnectionViewModel IncomingConnection
        {
            get { return SchemeViewModel.Connections.SingleOrDefault(c => c.Destination == this); }
        }

        public EquipmentViewModel IncomingEquipment
        {
            get { return IncomingConnection?.Source; }
        }

        public IEnumerable<ConnectionViewModel> OutgoingConnections
        {
            get { return SchemeViewModel.Connections.Where(c => c.Source == this).OrderBy(c => c.SourcePort); }
        }

        public IEnumerable<EquipmentViewModel> OutgoingEquipments
        {
            get { return OutgoingConnections.Where(c => !c.IsOpen).Select(c => c.Destination); }
        }

        
        public IEnumerable<ConnectionViewModel> Connections
        {
            get
            {
                yield return IncomingConnection;
                foreach (var connectionViewModel in OutgoingConnections)
                {
                    yield return connectionViewModel;
                }
            }
        }

        internal virtual int? GetDefaultPort() { return null; }

        protected override void OnSchemeElementsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) {
            base.OnSchemeElementsCollectionChanged(sender, args);

            // With zero or one connected downstream equipment the node can be removed; two or more
            // blocks it.
            CanRemove = OutgoingEquipments.Count() <= 1;
        }
    }
}
