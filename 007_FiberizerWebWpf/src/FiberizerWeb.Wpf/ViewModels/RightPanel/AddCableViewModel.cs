/*
 * Edits a cable's name, type and two end locations, then writes name and ends into a Cable. Both
 * ends choose from the same location list. For an existing cable, the constructor takes its name,
 * its type and the other location holding it. CanOk needs every field set and two different ends.
 * Each end re-raises CanOk on its owner when it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using FiberizerWeb.FiberizerWebDataOperationsService;

namespace FiberizerWeb.ViewModels.RightPanel
{
    // The form of a network cable: its name, type and the two locations it joins.
    public class AddCableViewModel : OverlapRightPanelViewModel
    {
        private string _name;
        private CableType _selectedCableType;

        public AddCableViewModel(Dictionary<Guid, CableType> cableTypes, List<LocationViewModel> locations,
            LocationViewModel locationA = null, CableViewModel cable = null)
        {
            // Only the types are offered; the id keys find the edited cable's type.
            CableTypes = cableTypes.Values.ToList();
            // A may start null, leaving it for the user to pick.
            A = new CableEndViewModel(locations, this) { SelectedLocation = locationA };
            B = new CableEndViewModel(locations, this);
            if (cable != null)
            {
                Name = cable.Cable.Name;
                // An unknown type id leaves the type empty, so CanOk stays false until one is
                // chosen.
                SelectedCableType = cableTypes.TryGetValue(cable.Cable.CableTypeId, out var type) ? type : null;
                // B is the first location other than A whose cable list holds this cable. With
                // locationA null, any location holding it qualifies.
                B.SelectedLocation = locations.FirstOrDefault(x => x != locationA && x.Location.Cables.Contains(cable.Cable.Id));
            }
            else
            {
                SelectedCableType = CableTypes.FirstOrDefault();
            }
        }

        public List<CableType> CableTypes { get; }

        public CableEndViewModel A { get; }

        public CableEndViewModel B { get; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyOfPropertyChange(() => Name);
                NotifyOfPropertyChange(() => CanOk);
            }
        }

        public CableType SelectedCableType
        {
            get { return _selectedCableType; }
            set
            {
                _selectedCableType = value;
                NotifyOfPropertyChange(() => SelectedCableType);
                NotifyOfPropertyChange(() => CanOk);
            }
        }

        public override bool CanOk => !string.IsNullOrEmpty(Name) && SelectedCableType != null && A.SelectedLocation != null &&
                                      B.SelectedLocation != null && A.SelectedLocation != B.SelectedLocation;

        // Names the cable and joins it to the two locations (and to no other).
        public void ApplyChanges(Cable cable)
        {
            cable.Name = Name;
            // Walks every location, not just the two ends, so a cable whose end moved is taken off
            // the old location. Both ends must be selected, as CanOk requires.
            foreach (var location in A.Locations.Select(x => x.Location))
            {
                var isEnd = location == A.SelectedLocation.Location || location == B.SelectedLocation.Location;
                // The Contains check keeps a location from listing the id twice.
                if (isEnd && !location.Cables.Contains(cable.Id))
                    location.Cables.Add(cable.Id);
                else if (!isEnd)
                    location.Cables.Remove(cable.Id);
            }
        }

        // An end of the cable: the location chosen among the network's.
        public class CableEndViewModel : PropertyChangedBase
        {
            private readonly AddCableViewModel _owner;
            private LocationViewModel _selectedLocation;

            public CableEndViewModel(List<LocationViewModel> locations, AddCableViewModel owner)
            {
                Locations = locations;
                _owner = owner;
            }

            public List<LocationViewModel> Locations { get; }

            public LocationViewModel SelectedLocation
            {
                get { return _selectedLocation; }
                set
                {
                    _selectedLocation = value;
                    NotifyOfPropertyChange(() => SelectedLocation);
                    _owner.NotifyOfPropertyChange(() => _owner.CanOk);
                }
            }
        }
    }
}
