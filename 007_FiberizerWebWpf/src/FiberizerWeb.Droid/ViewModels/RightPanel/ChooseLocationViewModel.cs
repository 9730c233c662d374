/*
 * Drives a chain of dependent selections through Caliburn.Micro property-change notifications.
 * Setting SelectedLocation rebuilds the list of connection kinds and resets SelectedConnection to
 * the "not connected" entry. Setting SelectedConnection refreshes both the ODF and the closure
 * parts. Only the part that matches the chosen kind gets a list and a first-item selection; the
 * other part's selection is set to null.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace FiberizerWeb.ViewModels.RightPanel
{
    public class ChooseLocationViewModel : PropertyChangedBase
    {
        /// <summary>
        /// These keys are both the entries shown in Connections and the values that UpdateOdfs and
        /// UpdateClosures compare against, so renaming one changes which list gets filled.
        /// </summary>
        public const string OdfConnection = "IDS_Odf";
        public const string NotConnectedConnection = "IDS_Not_connected";
        public const string ClosureConnection = "IDS_Closure";

        private IEnumerable<LocationViewModel> _locations;
        private LocationViewModel _selectedLocation;
        private List<string> _connections;
        private string _selectedConnection;
        private List<OdfViewModel> _odfs;
        private OdfViewModel _selectedOdf;
        private List<ClosureViewModel> _closures;
        private ClosureViewModel _selectedClosure;

        public IEnumerable<LocationViewModel> Locations
        {
            get { return _locations; }
            set
            {
                if (_locations == value) return;
                _locations = value;
                NotifyOfPropertyChange(() => Locations);
            }
        }

        public LocationViewModel SelectedLocation
        {
            get { return _selectedLocation; }
            set
            {
                if (_selectedLocation == value) return;
                _selectedLocation = value;
                // The connection list is rebuilt before SelectedLocation is announced, so
                // listeners see the new Connections and SelectedConnection first.
                UpdateConnections();
                NotifyOfPropertyChange(() => SelectedLocation);
            }
        }

        public List<string> Connections
        {
            get { return _connections; }
            set
            {
                if (Equals(value, _connections)) return;
                _connections = value;
                NotifyOfPropertyChange(() => Connections);
            }
        }

        public string SelectedConnection
        {
            get { return _selectedConnection; }
            set
            {
                // Picking the kind that is already selected returns here, so Odfs and Closures are
                // not reloaded from the location.
                if (value == _selectedConnection) return;
                _selectedConnection = value;
                // Both updates run on every change, so the selection that does not match the new
                // kind is cleared to null.
                UpdateOdfs();
                UpdateClosures();
                NotifyOfPropertyChange(() => SelectedConnection);
            }
        }

        private void UpdateConnections()
        {
            // With no location, clearing SelectedConnection nulls SelectedOdf and SelectedClosure
            // through its setter, while Connections keeps its previous list.
            if (SelectedLocation == null)
            {
                SelectedConnection = null;
                return;
            }

            // "Not connected" is always first and becomes the default; a location with ODFs but no
            // closures yields [Not connected, Odf].
            var connections = new List<string> { NotConnectedConnection };
            if (SelectedLocation.OdfsViewModel.Any())
                connections.Add(OdfConnection);
            if (SelectedLocation.ClosuresViewModel.Any())
                connections.Add(ClosureConnection);
            Connections = connections;
            // If the previous kind was already "Not connected", the setter exits early; the ODF
            // and closure selections were already null from that earlier choice.
            SelectedConnection = connections.First();
        }

        public List<OdfViewModel> Odfs
        {
            get { return _odfs; }
            set
            {
                if (_odfs == value) return;
                _odfs = value;
                NotifyOfPropertyChange(() => Odfs);
            }
        }

        public OdfViewModel SelectedOdf
        {
            get { return _selectedOdf; }
            set
            {
                if (_selectedOdf == value) return;
                _selectedOdf = value;
                NotifyOfPropertyChange(() => SelectedOdf);
            }
        }

        private void UpdateOdfs()
        {
            // Odf is only offered when the location has at least one ODF, so First() below finds
            // an item when the kind came from UpdateConnections.
            if (_selectedConnection == OdfConnection)
            {
                Odfs = SelectedLocation.OdfsViewModel.ToList();
                SelectedOdf = Odfs.First();
            }
            else
            {
                // Only the selection is cleared; the Odfs list keeps its last contents.
                SelectedOdf = null;
            }
        }

        public List<ClosureViewModel> Closures
        {
            get { return _closures; }
            set
            {
                if (_closures == value) return;
                _closures = value;
                NotifyOfPropertyChange(() => Closures);
            }
        }

        public ClosureViewModel SelectedClosure
        {
            get { return _selectedClosure; }
            set
            {
                if (_selectedClosure == value) return;
                _selectedClosure = value;
                NotifyOfPropertyChange(() => SelectedClosure);
            }
        }

        private void UpdateClosures()
        {
            // Closure is only offered when the location has closures, so First() has an item in
            // that case.
            if (_selectedConnection == ClosureConnection)
            {
                Closures = SelectedLocation.ClosuresViewModel.ToList();
                SelectedClosure = Closures.First();
            }
            else
            {
                SelectedClosure = null;
            }
        }

        /// <summary>
        /// Plain property without change notification; the constructor defaults it to true.
        /// </summary>
        public bool AllowChangeLocation { get; set; }

        public ChooseLocationViewModel()
        {
            AllowChangeLocation = true;
        }
    }
}
