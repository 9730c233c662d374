/*
 * Holds the state of a map that shows a set of SOR points. Its main job is to fit the view to
 * those points. Assigning SorOnMap recomputes MapZoom and Center before SorOnMap itself is
 * announced, so the new zoom and center notifications go out first. The fit relies on SizeScreen,
 * the pixel size of the view, so SizeScreen must be set before the points are assigned. It also
 * carries the selected tile source and a ServerIsOff flag, and every setter notifies only on a
 * real change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using FiberizerWeb.AbstractUi.Utils;
using FiberizerWeb.Map.C1MultiScaleTileSources;

namespace FiberizerWeb.ViewModels
{
    using Utils = FiberizerWeb.AbstractUi.Utils.Utils;

    public class SorMapViewModel : Caliburn.Micro.PropertyChangedBase
    {
        private List<SorOnMapViewModel> _sorOnMap;
        private OsmSourceBase _selectedMapSource;
        private bool _serverIsOff;

        private double _mapZoom = 3;
        private Point _center = Utils.GeoMapDefaultCenter;

        public SorMapViewModel()
        {
        }

        public Size SizeScreen { get; set; }
        
        public List<SorOnMapViewModel> SorOnMap
        {
            get => _sorOnMap;
            set
            {
                if (_sorOnMap == value)
                {
                    return;
                }

                _sorOnMap = value;

                ZoomAreaToFitScreen();

                NotifyOfPropertyChange(() => SorOnMap);
            }
        }

        /// <summary>
        /// Has three cases. With no points, the view is left unchanged. With one point, the view
        /// centers on it at zoom 15. With several points, a zoom is computed that fits their
        /// bounding box.
        /// </summary>
        private void ZoomAreaToFitScreen()
        {
            if (SorOnMap.Count == 0)
            {
                return;
            }

            // Takes the bounding box in degrees, with X as longitude and Y as latitude, and
            // converts its edges with the Utils distance helpers. Abs keeps the width and height
            // positive whichever edge maps to the larger value.
            if (SorOnMap.Count > 1)
            {
                double sXmin = SorOnMap.Min(point => point.GeoPoint.X);
                double sXmax = SorOnMap.Max(point => point.GeoPoint.X);
                double sYmin = SorOnMap.Min(point => point.GeoPoint.Y);
                double sYmax = SorOnMap.Max(point => point.GeoPoint.Y);

                var screenRect = new Rect(sXmin, sYmin, Math.Abs(sXmax - sXmin), Math.Abs(sYmax - sYmin));

                double rXmin = Utils.LongitudeDegToKm(sXmin);
                double rXmax = Utils.LongitudeDegToKm(sXmax);
                double rYmin = Utils.LatitudeDegToKm(sYmax);
                double rYmax = Utils.LatitudeDegToKm(sYmin);

                var realRect = new Rect(rXmin, rYmax, Math.Abs(rXmax - rXmin), Math.Abs(rYmin - rYmax));

                var scaleHeight = Math.Abs(realRect.Height / SizeScreen.Height);
                var scaleWidth = Math.Abs(realRect.Width / SizeScreen.Width);
                // Uses the larger of the horizontal and vertical distance-per-pixel values, so
                // that both dimensions fit on screen.
                var mapScale = scaleWidth > scaleHeight ? scaleWidth : scaleHeight;

                // Example: with mapScale 0.1 at a center latitude of 0, cos is 1 and level is
                // 20037.50834 / (0.1 × 256) ≈ 782.7. MapZoom is then log2(782.7) ≈ 9.61, and the
                // cosine shrinks the level at higher latitudes.
                var centerY = Utils.DegreeToRadian(Utils.Center(screenRect).Y);
                var cosY = Math.Cos(centerY);
                var level = 20037.50834 * cosY / (mapScale * Math.Pow(2.0, 8));
                MapZoom = Math.Log(level, 2);
                Center = Utils.Center(screenRect);
            }

            if (SorOnMap.Count == 1)
            {
                MapZoom = 15d;
                Center = SorOnMap.First().GeoPoint;
            }
        }
        
        public OsmSourceBase SelectedMapSource
        {
            get => _selectedMapSource;
            set
            {
                if (_selectedMapSource == value)
                {
                    return;
                }
                _selectedMapSource = value;
                NotifyOfPropertyChange(() => SelectedMapSource);
            }
        }

        public double MapZoom
        {
            get => _mapZoom;
            set
            {
                // The 1e-6 tolerance absorbs floating-point noise, so a computed zoom equal to the
                // current one within rounding causes no refresh.
                if (Math.Abs(_mapZoom - value) < 1e-6)
                {
                    return;
                }
                _mapZoom = value;
                NotifyOfPropertyChange(() => MapZoom);
            }
        }
        
        public Point Center
        {
            get => _center;
            set
            {
                if (_center == value)
                {
                    return;
                }
                _center = value;
                NotifyOfPropertyChange(() => Center);
            }
        }

        public bool ServerIsOff
        {
            get => _serverIsOff;
            set
            {
                if (value == _serverIsOff)
                {
                    return;
                }

                _serverIsOff = value;
                NotifyOfPropertyChange(nameof(ServerIsOff));
            }
        }
    }
}
