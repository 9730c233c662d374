/*
 * Holds the state of the map view: the selected tile source, the zoom level, the center point, and
 * three observable collections of locations, cables and routes drawn on the map. Each setter
 * raises change notification only when the new value differs, so bindings are not refreshed
 * needlessly. The zoom starts at 3 and the center starts at Utils.GeoMapDefaultCenter.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Windows;
using FiberizerWeb.AbstractUi.Utils;
using FiberizerWeb.Map.C1MultiScaleTileSources;

namespace FiberizerWeb.ViewModels
{
    using Utils = FiberizerWeb.AbstractUi.Utils.Utils;

    public class MapViewModel : Caliburn.Micro.PropertyChangedBase
    {
        private OsmSourceBase _selectedMapSource;
        private double _mapZoom = 3;
        private Point _center = Utils.GeoMapDefaultCenter;

        private ObservableCollection<LocationOnMapViewModel> _locationsOnMap;
        private ObservableCollection<CableOnMapViewModel> _cablesOnMap;
        private ObservableCollection<RouteOnMapViewModel> _routesOnMap;

        /// <summary>
        /// Creates all three collections here so bindings never start against null; callers
        /// normally add and remove items rather than replace the collections.
        /// </summary>
        public MapViewModel()
        {
            LocationsOnMap = new ObservableCollection<LocationOnMapViewModel>();
            CablesOnMap = new ObservableCollection<CableOnMapViewModel>();
            RoutesOnMap = new ObservableCollection<RouteOnMapViewModel>();
        }

        public OsmSourceBase SelectedMapSource
        {
            get { return _selectedMapSource; }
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
            get { return _mapZoom; }
            set
            {
                // Compares with a 1e-6 tolerance so floating-point noise from the map control does
                // not loop back as a change. For example, going from 3 to 3.0000005 is ignored,
                // while going to 3.001 notifies.
                if (Math.Abs(_mapZoom - value) < 1e-6)
                {
                    return;
                }
                _mapZoom = value;
                NotifyOfPropertyChange(() => MapZoom);
            }
        }

        /// <summary>
        /// These setters compare by reference. Assigning a different collection instance notifies
        /// even when its contents match, while adding items only raises the collection's own
        /// CollectionChanged.
        /// </summary>
        public ObservableCollection<LocationOnMapViewModel> LocationsOnMap
        {
            get { return _locationsOnMap; }
            set
            {
                if (_locationsOnMap == value)
                {
                    return;
                }
                _locationsOnMap = value;
                NotifyOfPropertyChange(() => LocationsOnMap);
            }
        }

        public ObservableCollection<CableOnMapViewModel> CablesOnMap
        {
            get { return _cablesOnMap; }
            set
            {
                if (_cablesOnMap == value)
                {
                    return;
                }
                _cablesOnMap = value;
                NotifyOfPropertyChange(() => CablesOnMap);
            }
        }

        public ObservableCollection<RouteOnMapViewModel> RoutesOnMap
        {
            get { return _routesOnMap; }
            set
            {
                if (_routesOnMap == value)
                {
                    return;
                }
                _routesOnMap = value;
                NotifyOfPropertyChange(() => RoutesOnMap);
            }
        }

        public Point Center
        {
            get { return _center; }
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
    }
}
