using FiberizerWeb.FiberizerWebDataOperationsService;

namespace FiberizerWeb.ViewModels
{
    // A route of the network tree: a chain of cables between two locations.
    public class NetRouteViewModel : CollectionViewModel
    {
        public NetRouteViewModel(NetRoute route)
        {
            UpdateRoute(route);
        }

        public NetRoute Route { get; private set; }

        public void UpdateRoute(NetRoute route)
        {
            Route = route;
            Id = route.Id;
            Name = route.Name;
            NotifyOfPropertyChange(() => Route);
        }
    }
}
