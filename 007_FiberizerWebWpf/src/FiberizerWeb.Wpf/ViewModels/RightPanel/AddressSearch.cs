using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace FiberizerWeb.Map.Search
{
    // Finds a city and a street of it with OpenStreetMap's Nominatim geocoder.
    public class AddressSearch
    {
        private const string SearchUrl = "https://nominatim.openstreetmap.org/search?format=json&limit=1";

        public SearchResult CitySearch { get; private set; }

        public SearchResult StreetSearch { get; private set; }

        public async Task Search(string city, string street)
        {
            CitySearch = StreetSearch = null;
            if (string.IsNullOrEmpty(city))
                return;
            CitySearch = await Find("&city=" + Uri.EscapeDataString(city));
            if (CitySearch != null && !string.IsNullOrEmpty(street))
                StreetSearch = await Find("&city=" + Uri.EscapeDataString(city) + "&street=" + Uri.EscapeDataString(street));
        }

        private static async Task<SearchResult> Find(string query)
        {
            using (var client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
            {
                client.Headers.Add(HttpRequestHeader.UserAgent, "Fiberizer Desktop Plus");
                var place = JArray.Parse(await client.DownloadStringTaskAsync(SearchUrl + query)).FirstOrDefault();
                if (place == null)
                    return null;
                // boundingbox: south, north, west, east latitudes and longitudes
                var box = place["boundingbox"].Select(x => double.Parse((string)x, CultureInfo.InvariantCulture)).ToArray();
                return new SearchResult
                {
                    Latitude = double.Parse((string)place["lat"], CultureInfo.InvariantCulture),
                    Longitude = double.Parse((string)place["lon"], CultureInfo.InvariantCulture),
                    BoundingRect = new Rect(box[2], box[0], box[3] - box[2], box[1] - box[0])
                };
            }
        }
    }

    // A place found: its centre and the longitude/latitude rectangle around it.
    public class SearchResult
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public Rect BoundingRect { get; set; }
    }

    // OpenStreetMap tile numbering: fractional tile coordinates of a longitude and latitude at a zoom level.
    public static class TileGenerator
    {
        public static double GetTileX(double longitude, int zoom)
        {
            return (longitude + 180) / 360 * (1 << zoom);
        }

        public static double GetTileY(double latitude, int zoom)
        {
            var lat = latitude * Math.PI / 180;
            return (1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * (1 << zoom);
        }

        // The zoom at which a span that takes one pixel per scale unit at zoom 0 fills the screen.
        public static int GetZoom(double scale)
        {
            return Math.Max(0, (int)Math.Floor(Math.Log(scale, 2)));
        }
    }
}
