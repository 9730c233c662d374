using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace FiberizerWeb.Map.C1MultiScaleTileSources
{
    // The tile source of a map view: where its tiles come from (x, y at a zoom level, the OSM scheme).
    public abstract class OsmSourceBase
    {
        protected abstract string TileUrlFormat { get; }

        public Uri GetTileUri(int zoom, int x, int y)
        {
            return new Uri(string.Format(TileUrlFormat, zoom, x, y));
        }

        // True when the tile server can't give the first tile (no network, server down): the map view says so.
        public async Task<bool> IsServerOff()
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) })
                {
                    client.DefaultRequestHeaders.UserAgent.ParseAdd("FiberizerDesktopPlus");
                    using (var response = await client.GetAsync(GetTileUri(0, 0, 0), HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                        return !response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return true;
            }
        }
    }

    // OpenStreetMap's public tile server.
    public class ExternalOsmSource : OsmSourceBase
    {
        protected override string TileUrlFormat => "https://tile.openstreetmap.org/{0}/{1}/{2}.png";
    }
}
