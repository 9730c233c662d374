/*
 * Carries a named cable path as an array of points and works out its center as the mean of those
 * points.
 */
using System;
using System.Linq;

namespace FiberizerWeb.ViewModels
{
    public class CableOnMapViewModel
    {
        public System.Windows.Point[] GeoPoints { get; set; }
        public System.Windows.Point CenterGeoPoint
        {
            get
            {
                // This is the plain average of X and Y. An empty array gives NaN for both, because
                // 0.0/0 is NaN.
                return new System.Windows.Point(GeoPoints.Sum(p => p.X) / GeoPoints.Count(),
                    GeoPoints.Sum(p => p.Y) / GeoPoints.Count());
            }
        }
        public string Name { get; set; }
    }
}
