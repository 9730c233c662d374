/*
 * Backs the panel that creates or edits a location by placing a marker on a map. The user either
 * types a city and street, which `Search` geocodes through `AddressSearch` before centering the
 * map on the result, or types "latitude, longitude" text, which
 * `SetCenterByLocationMarkerCoordinates` parses. Both paths end in `SetLocation`, which moves the
 * map center and the marker. An observer set up in `Init` rewrites `LocationMarkerCoordinates`
 * whenever the marker's `GeoPoint` changes, so the text and the marker stay in step. `CanOk`
 * depends only on `City` being non-empty. `SetActualSize` should run before `CenterMap` so that
 * the zoom is fitted to the real viewport.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using FiberizerWeb.AbstractUi.Utils;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Map.Search;
using Brasazo.SharedCommons.Mvvm.PropertyObserver;

namespace FiberizerWeb.ViewModels.RightPanel
{
    using Utils = FiberizerWeb.AbstractUi.Utils.Utils;

    public class AddLocationViewModel : OverlapRightPanelViewModel
    {
        /// <summary>
        /// Serves as the fixed zoom after coordinate entry and also as the upper bound on the
        /// fitted zoom in `CenterMap`.
        /// </summary>
        private const int MinZoom = 15;
        private AddressSearch _search;
        private CompositionObserver<LocationOnMapViewModel> _locationMarkerObserver;
        private string _city;
        public LocationOnMapViewModel LocationMarker { get; set; }
        public string OkTextId { get; set; }

        private string _locationMarkerCoordinates;
        private bool _isLoading;
        private string _errorMessageId;
        /// <summary>
        /// These viewport size values are used by `CenterMap` until `SetActualSize` supplies the
        /// real ones.
        /// </summary>
        private double _actualWidth = 1;
        private double _actualHeight = 1;

        public AddLocationViewModel()
        {
            OkTextId = "IDS_Create";
            Init(new LocationOnMapViewModel());
        }

        /// <summary>
        /// Starts from `Utils.GeoMapDefaultCenter` and overrides X/Y with the stored point when
        /// there is one, so a location without coordinates opens at the default center.
        /// </summary>
        public AddLocationViewModel(Location location)
        {
            OkTextId = "IDS_Save";
            City = location.City;
            Street = location.StreetAddress;
            var generalPoint = Utils.GeoMapDefaultCenter;
            if (location.GeoPoint != null)
            {
                generalPoint.X = location.GeoPoint.Value.X;
                generalPoint.Y = location.GeoPoint.Value.Y;
            }
            Init(new LocationOnMapViewModel {GeoPoint = generalPoint});
            // `Init` has already formatted the marker into `LocationMarkerCoordinates`, so this
            // parses that text back to center the map on the marker at `MinZoom`.
            SetCenterByLocationMarkerCoordinates();
        }

        private void Init(LocationOnMapViewModel locationMarker)
        {
            _search = new AddressSearch();
            Map = new MapViewModel { SelectedMapSource = new Map.C1MultiScaleTileSources.ExternalOsmSource() };
            LocationMarker = locationMarker;
            UpdateCoordinates();
            // Registered after the first `UpdateCoordinates` call, so later `GeoPoint` changes,
            // including those made by `SetLocation`, refresh the coordinate text.
            _locationMarkerObserver = CompositionObserver.TrackProp(LocationMarker).RegisterHandler(
                x => x.GeoPoint, (LocationOnMapViewModel model) => { UpdateCoordinates(); });
            // Sets the initial `CanOk`, which matters in create mode where `City` is never
            // assigned.
            Validate();
        }

        public string City
        {
            get { return _city; }
            set
            {
                if (value == _city)
                {
                    return;
                }
                _city = value;
                NotifyOfPropertyChange(() => City);
                Validate();
            }
        }

        /// <summary>
        /// Has no change notification and plays no part in validation; only `Search` reads it.
        /// </summary>
        public string Street { get; set; }

        public string LocationMarkerCoordinates
        {
            get { return _locationMarkerCoordinates; }
            set
            {
                if (_locationMarkerCoordinates == value)
                {
                    return;
                }
                _locationMarkerCoordinates = value;
                NotifyOfPropertyChange(() => LocationMarkerCoordinates);
            }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (value.Equals(_isLoading))
                {
                    return;
                }
                _isLoading = value;
                NotifyOfPropertyChange(() => IsLoading);
            }
        }

        public string ErrorMessageId
        {
            get { return _errorMessageId; }
            set
            {
                if (value == _errorMessageId)
                {
                    return;
                }
                _errorMessageId = value;
                NotifyOfPropertyChange(() => ErrorMessageId);
            }
        }

        public MapViewModel Map { get; private set; }

        /// <summary>
        /// Result precedence: a street match centers the map with no error. A city-only match
        /// centers on the city and reports `IDS_StreetNotFound` only if a street was typed. No
        /// match reports `IDS_CityNotFound` when a city was typed. Any exception shows `IDS_Error`.
        /// `IsLoading` is reset in `finally`.
        /// </summary>
        public async Task Search()
        {
            try
            {
                if (IsLoading)
                {
                    return;
                }
                IsLoading = true;
                ErrorMessageId = null;
                await _search.Search(City, Street);
                if (_search.StreetSearch != null)
                {
                    CenterMap(_search.StreetSearch);
                    ErrorMessageId = null;
                }
                else if (_search.CitySearch != null)
                {
                    CenterMap(_search.CitySearch);
                    if (!string.IsNullOrEmpty(Street))
                    {
                        ErrorMessageId = "IDS_StreetNotFound";
                    }
                }
                else if (!string.IsNullOrEmpty(City))
                {
                    ErrorMessageId = "IDS_CityNotFound";
                }
            }
            catch (Exception)
            {
                ErrorMessageId = "IDS_Error";
            }
            finally
            {
                IsLoading = false;
            }
        }

        public void SetCenterByLocationMarkerCoordinates()
        {
            ErrorMessageId = null;
            double latitude;
            double longitude;
            // The first number is latitude and the second is longitude, matching the Y-then-X
            // order `UpdateCoordinates` writes. For example, "55.75, 37.62" calls
            // `SetLocation(37.62, 55.75)`.
            if (TryParseLatitudeLongitude(LocationMarkerCoordinates, out longitude, out latitude))
            {
                SetLocation(longitude, latitude);
                Map.MapZoom = MinZoom;
            }
            else
            {
                ErrorMessageId = "IDS_Error";
            }
        }

        /// <summary>
        /// Converts the bounding box edges to zoom-0 tile coordinates and multiplies by 256 to get
        /// the box's pixel extent at zoom 0. It divides the viewport size by that extent for each
        /// axis and takes the smaller zoom so the whole box fits, then caps it at `MinZoom`.
        /// </summary>
        public void CenterMap(SearchResult searchResult)
        {
            double longitude = searchResult.Longitude;
            double latitude = searchResult.Latitude;
            Rect boundingRect = searchResult.BoundingRect;
            double minX = TileGenerator.GetTileX(longitude - boundingRect.Width / 2, 0);
            double maxX = TileGenerator.GetTileX(longitude + boundingRect.Width / 2, 0);
            // Higher latitude is paired with `minY` here, so `deltaY` comes out positive.
            double maxY = TileGenerator.GetTileY(latitude - boundingRect.Height / 2, 0);
            double minY = TileGenerator.GetTileY(latitude + boundingRect.Height / 2, 0);
            double deltaY = (maxY - minY) * 256;
            double deltaX = (maxX - minX) * 256;
            int zoomX = TileGenerator.GetZoom(_actualHeight / deltaY);
            int zoomY = TileGenerator.GetZoom(_actualWidth / deltaX);
            int z = Math.Min(zoomX, zoomY);
            SetLocation(longitude, latitude);
            Map.MapZoom = Math.Min(z, MinZoom);
        }

        private void Validate()
        {
            CanOk = !string.IsNullOrEmpty(City);
        }

        private void SetLocation(double longitude, double latitude)
        {
            // `Point` X is longitude and Y is latitude, both for the map center and for the
            // marker.
            Map.Center = new Point(longitude, latitude);
            LocationMarker.GeoPoint = new Point(longitude, latitude);
        }

        public void SetActualSize(double actualWidth, double actualHeight)
        {
            _actualWidth = actualWidth;
            _actualHeight = actualHeight;
        }

        private void UpdateCoordinates()
        {
            // Writes latitude first, with at most six decimals and invariant culture, so the
            // decimal point never collides with the comma separator.
            LocationMarkerCoordinates = string.Format(CultureInfo.InvariantCulture, "{0:0.######}, {1:0.######}", LocationMarker.GeoPoint.Y, LocationMarker.GeoPoint.X);
        }

        private static bool TryParseLatitudeLongitude(string text, out double longitude, out double latitude)
        {
            longitude = 0;
            latitude = 0;
            // Requires exactly two non-empty comma-separated parts. `NumberStyles.Float` accepts
            // the space after the comma. On any failure both outputs end at 0 and the method
            // returns false.
            var splited = text.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (splited.Length == 2 &&
                double.TryParse(splited[0], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude) &&
                double.TryParse(splited[1], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
            {
                return true;
            }
            return false;
        }
    }
}
