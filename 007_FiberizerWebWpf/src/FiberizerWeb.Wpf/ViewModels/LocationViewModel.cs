using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FiberizerWeb.FiberizerWebDataOperationsService;

namespace FiberizerWeb.ViewModels
{
    // A location of the network tree with its closures, ODFs and the cables that end there.
    public class LocationViewModel : CollectionViewModel, IAlerted
    {
        private Location _location;
        private bool _showAlert;

        public LocationViewModel(Location location)
        {
            Id = location.Id;
            Location = location;
            ClosuresViewModel = new ObservableCollection<ClosureViewModel>();
            OdfsViewModel = new ObservableCollection<OdfViewModel>();
            CablesViewModel = new ObservableCollection<CableViewModel>();
        }

        public Location Location
        {
            get { return _location; }
            set
            {
                _location = value;
                Name = value.Name;
                NotifyOfPropertyChange(() => Location);
            }
        }

        // Set while a monitored route through this location is failing: its place on the map shows it.
        public bool ShowAlert
        {
            get { return _showAlert; }
            set
            {
                if (_showAlert == value)
                    return;
                _showAlert = value;
                NotifyOfPropertyChange(() => ShowAlert);
            }
        }

        public ObservableCollection<ClosureViewModel> ClosuresViewModel { get; }

        public ObservableCollection<OdfViewModel> OdfsViewModel { get; }

        public ObservableCollection<CableViewModel> CablesViewModel { get; }

        public override IEnumerable<CollectionViewModel> Children =>
            ClosuresViewModel.Cast<CollectionViewModel>().Concat(OdfsViewModel).Concat(CablesViewModel);

        // The cables of this location by id.
        public Dictionary<Guid, CableViewModel> CableViewModelsForMyLocation => CablesViewModel.ToDictionary(x => x.Cable.Id);

        // The ODFs of this location: fibre-to-fibre connections join the ODFs of one location.
        public IEnumerable<OdfViewModel> OdfViewModelsThatCouldBeConnectedToMe => OdfsViewModel;

        public void RemoveClosure(ClosureViewModel closure)
        {
            ClosuresViewModel.Remove(closure);
            Location.Closures.Remove(closure.Closure.Id);
            NotifyOfPropertyChange(() => Children);
        }

        public void RemoveOdf(OdfViewModel odf)
        {
            OdfsViewModel.Remove(odf);
            Location.Odfs.Remove(odf.Odf.Id);
            NotifyOfPropertyChange(() => Children);
        }

        public void RemoveCable(CableViewModel cable)
        {
            CablesViewModel.Remove(cable);
            Location.Cables.Remove(cable.Cable.Id);
            NotifyOfPropertyChange(() => Children);
        }
    }
}
