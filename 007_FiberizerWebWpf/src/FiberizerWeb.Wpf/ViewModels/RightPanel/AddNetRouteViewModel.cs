/*
 * Backs a panel that defines a net route along cables between two network locations through a
 * cascade of selections. Choosing a start location runs `Update`, which fills `EndLocations` with
 * the network locations reachable from it. Choosing an end location runs `FindRoutes`, which lists
 * the distinct cable routes between the two. Each step first clears everything downstream and then
 * preselects the first candidate, so changing one selection refreshes all later ones. `ToRoute`
 * turns the final selection into a `NetRoute`.
 */
using Caliburn.Micro;
using FiberizerWeb.FiberizerWebDataOperationsService;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FiberizerWeb.FiberizerWebDataOperationsService.PathEnumeration;

namespace FiberizerWeb.ViewModels.RightPanel
{
    public class AddNetRouteViewModel : OverlapRightPanelViewModel
    {
        /// <summary>
        /// Both services are resolved from the IoC container when the view model is constructed, so
        /// they must already be registered.
        /// </summary>
        readonly CollectionsPanelViewModel _collectionsPanel = IoC.Get<CollectionsPanelViewModel>();
        readonly InfrastructureProvider _infrastructureProvider = IoC.Get<FiberizerWeb.FiberizerWebDataOperationsService.InfrastructureProvider>();

        public AddNetRouteViewModel(List<LocationViewModel> startLocations)
        {
            StartLocations = startLocations;
            // Assigning through the property runs the full `Update` cascade. An empty list leaves
            // everything null, and a null list makes `FirstOrDefault` throw.
            SelectedStartLocation = startLocations.FirstOrDefault();
        }

        private string _name;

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
                NotifyOfPropertyChange(() => CanOk);
            }
        }

        LocationViewModel _selectedStartLocation;
        public LocationViewModel SelectedStartLocation
        {
            get { return _selectedStartLocation; }
            set
            {
                if (_selectedStartLocation == value)
                {
                    return;
                }
                // The field is set before `Update` because `Update` reads `SelectedStartLocation`
                // to compute the reachable locations.
                _selectedStartLocation = value;
                Update();
                NotifyOfPropertyChange(() => SelectedStartLocation);
                NotifyOfPropertyChange(() => CanOk);
            }
        }

        List<LocationViewModel> _startLocations;
        public List<LocationViewModel> StartLocations
        {
            get { return _startLocations; }
            set
            {
                if (_startLocations == value)
                {
                    return;
                }
                _startLocations = value;
                NotifyOfPropertyChange(() => StartLocations);
                NotifyOfPropertyChange(() => CanOk);
            }
        }

        ObservableCollection<LocationViewModel> _endLocations;
        public ObservableCollection<LocationViewModel> EndLocations
        {
            get { return _endLocations; }
            set
            {
                if (_endLocations == value)
                {
                    return;
                }
                _endLocations = value;
                NotifyOfPropertyChange(() => EndLocations);
                NotifyOfPropertyChange(() => CanOk);
            }
        }

        LocationViewModel _selectedEndLocation;
        public LocationViewModel SelectedEndLocation
        {
            get { return _selectedEndLocation; }
            set
            {
                if (_selectedEndLocation == value)
                {
                    return;
                }
                // The field is set before `FindRoutes` because that method reads the new end
                // location.
                _selectedEndLocation = value;
                FindRoutes();
                NotifyOfPropertyChange(() => SelectedEndLocation);
                NotifyOfPropertyChange(() => CanOk);
            }
        }

        /// <summary>
        /// Clears the old routes first so stale ones never remain visible. Routes whose
        /// optical-cable string form is identical are grouped, and only the first of each group is
        /// kept. Each remaining route is then turned into a list of view objects via `ToView`.
        /// </summary>
        private void FindRoutes()
        {
            Routes = null;
            SelectedRoute = null;
            if (SelectedEndLocation == null)
            {
                return;
            }

            var graph = _infrastructureProvider.Graph;
            var opticalCableDictionary = graph.Cables;
            var routes = new CableRouteBuilder(graph)
                .Start(SelectedStartLocation.Location)
                .GetRoutesEndingInLocation(SelectedEndLocation.Location)
                .Select(x => new { CableRoute = x, Key = x.ToOpticalCableRoute(opticalCableDictionary).ToString() })
                .GroupBy(x => x.Key)
                .Select(x => x.First().CableRoute);
            Routes = new ObservableCollection<List<object>>(routes.Select(x => x.ToView(opticalCableDictionary)).Select(y => y.ToList()));
            SelectedRoute = Routes.FirstOrDefault();
        }

        private ObservableCollection<List<Object>> _routes;
        public ObservableCollection<List<Object>> Routes
        {
            get { return _routes; }
            set
            {
                if (_routes == value)
                {
                    return;
                }
                _routes = value;
                NotifyOfPropertyChange(() => Routes);
                NotifyOfPropertyChange(() => CanOk);
            }
        }

        private List<Object> _selectedRoute;
        public List<Object> SelectedRoute
        {
            get { return _selectedRoute; }
            set
            {
                if (_selectedRoute == value)
                {
                    return;
                }
                _selectedRoute = value;
                NotifyOfPropertyChange(() => SelectedRoute);
                NotifyOfPropertyChange(() => CanOk);
            }
        }

        /// <summary>
        /// `All` evaluates the delegates in order and stops at the first false one. Each null check
        /// therefore guards the `Any()` call that follows it. For example, a null `StartLocations`
        /// returns false before `StartLocations.Any()` is reached.
        /// </summary>
        public override bool CanOk
        {
            get
            {
                return new Func<bool>[]
                {
                    () => !String.IsNullOrEmpty(Name),
                    () => StartLocations != null,
                    () => StartLocations.Any(),
                    () => SelectedStartLocation != null,
                    () => EndLocations != null,
                    () => EndLocations.Any(),
                    () => SelectedEndLocation != null,
                    () => Routes != null,
                    () => Routes.Any(),
                    () => SelectedRoute != null,
                }.All(x => x());
            }
        }

        /// <summary>
        /// Resetting `SelectedEndLocation` to null makes `FindRoutes` clear the routes as well. End
        /// candidates are the `LocationViewModel` children of `MyNetwork` whose Id is in the
        /// reachable set; the `HashSet` gives fast lookups. Selecting the first candidate then
        /// triggers `FindRoutes`. The method returns `this` so calls can be chained.
        /// </summary>
        public AddNetRouteViewModel Update()
        {
            EndLocations = null;
            SelectedEndLocation = null;
            Routes = null;
            SelectedRoute = null;

            if (SelectedStartLocation != null)
            {
                var reachableLocationsHashSet = new HashSet<Guid>(
                    new CableRouteBuilder(_infrastructureProvider.Graph)
                    .Start(SelectedStartLocation.Location).GetReachableLocations().Select(x => x.Id));

                EndLocations = new ObservableCollection<LocationViewModel>(_collectionsPanel.MyNetwork.Children.OfType<LocationViewModel>()
                    .Where(x => reachableLocationsHashSet.Contains(x.Location.Id)));

                SelectedEndLocation = EndLocations.FirstOrDefault();
            }

            return this;
        }

        /// <summary>
        /// Assumes `CanOk` holds; a null selected route, start or end would fail here. The start Id
        /// is passed before the end Id.
        /// </summary>
        public NetRoute ToRoute()
        {
            var route = new NetRoute
            {
                Name = Name
            }.Cable(CableRoute.ToStringArray(SelectedRoute));

            return route.EndLocation(new[] { SelectedStartLocation, SelectedEndLocation }.Select(x => x.Location.Id).ToArray());
        }
    }
}
