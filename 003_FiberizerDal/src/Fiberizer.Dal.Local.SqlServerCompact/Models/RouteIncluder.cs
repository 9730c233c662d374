/*
 * Holds two flags that choose whether collections and RTU connections are included with a route.
 */
namespace Fiberizer.Dal.Models
{
    public class RouteIncluder
    {
        public bool Collections;
        public bool RtuConnections;
    }
}
