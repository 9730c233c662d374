/*
 * Common base of routes and route collections in the route tree. It gives each node a Parent
 * collection, a slash-separated path built from the names of its enclosing collections, and a
 * comparer that orders collections before routes.
 */
namespace FiberizerWeb.ViewModels
{
    using System;


    using Fiberizer.Common;

    /// <summary>
    /// This class is abstract to not to be instantiated explicitly.
    /// One of its classes, <see cref="RouteCollectionViewModel"/>, 
    /// though is not abstract in order to be cleanly converted from dalmodel.
    /// </summary>
    public abstract class RouteOrCollectionViewModel : StrongCollectionViewModel<RouteOrCollectionViewModel>
    {
        public RouteCollectionViewModel Parent { get; set; }

        public string GetPath()
        {
            return DoGetPath(string.Empty, this);
        }

        /// <summary>
        /// Walks up through Parent, prepending only collection names. Example: a route in B inside
        /// A gives "", then "B", then "A/B"; a route's own name is never included, and a top-level
        /// route gives an empty string.
        /// </summary>
        private static string DoGetPath(string currentPath, RouteOrCollectionViewModel vm)
        {
            if (vm == null)
            {
                return currentPath;
            }

            if (vm is RouteCollectionViewModel)
            {
                currentPath = currentPath == string.Empty ? vm.Name : "{0}/{1}".FormatWith(vm.Name, currentPath);
            }

            return DoGetPath(currentPath, vm.Parent);
        }

        protected RouteOrCollectionViewModel() { }

        /// <summary>
        /// Two routes or two non-routes compare with NameComparer; otherwise the non-route goes
        /// first, so a route as y gives -1 and a route as x gives 1.
        /// </summary>
        public static Func<RouteOrCollectionViewModel, RouteOrCollectionViewModel, int> RouteComparer =
            (x, y) =>
                {
                    bool xIsRoute = x is RouteViewModel;
                    bool yIsRoute = y is RouteViewModel;

                    if (xIsRoute == yIsRoute)
                    {
                        return NameComparer(x, y);
                    }

                    if (yIsRoute)
                    {
                        return -1;
                    }

                    return 1;
                };
    }
}
