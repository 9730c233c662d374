/*
 * Holds a named route and its geographic points.
 */
using System.Linq;
using System.Windows;

namespace FiberizerWeb.ViewModels
{
    public class RouteOnMapViewModel
    {
        public Point[] GeoPoints { get; set; }

        /// <summary>
        /// Mean of all X and Y values; an empty array yields NaN.
        /// </summary>
        public Point CenterGeoPoint => new Point(GeoPoints.Sum(p => p.X) / GeoPoints.Count(), GeoPoints.Sum(p => p.Y) / GeoPoints.Count());

        public string Name { get; set; }
    }
}
