// Stands in for BruTile (tile schemas and sources): the members 005 ImageGetter.GetGeoMapData calls.
// The OpenStreetMap schema maths (spherical Mercator, 256-pixel tiles, rows from the top) is real; no tile is downloaded.
using System;
using System.Collections.Generic;
using BruTile.Web;

namespace BruTile
{
    public struct Extent
    {
        public Extent(double minX, double minY, double maxX, double maxY)
        {
            MinX = minX;
            MinY = minY;
            MaxX = maxX;
            MaxY = maxY;
        }

        public double MinX { get; }
        public double MinY { get; }
        public double MaxX { get; }
        public double MaxY { get; }
        public double Width => MaxX - MinX;
        public double Height => MaxY - MinY;
    }

    public class TileInfo
    {
        public Extent Extent { get; set; }
    }
}

namespace BruTile.Web
{
    public class HttpTileSource
    {
        public HttpTileSource(Predefined.GlobalSphericalMercator schema)
        {
            Schema = schema;
        }

        public Predefined.GlobalSphericalMercator Schema { get; }

        // No network here: every tile comes back missing.
        public byte[] GetTile(TileInfo tileInfo) => null;
    }
}

namespace BruTile.Predefined
{
    public enum KnownTileSource
    {
        OpenStreetMap
    }

    public static class KnownTileSources
    {
        /// <summary>
        /// The source argument is ignored here, unlike BruTile, whose Create picks the schema and
        /// server by source: every call gives the same HttpTileSource, with a spherical Mercator
        /// schema for levels 0 to 18.
        /// </summary>
        public static HttpTileSource Create(KnownTileSource source) => new HttpTileSource(new GlobalSphericalMercator(0, 18));
    }

    public class GlobalSphericalMercator
    {
        private const double HalfWorld = 20037508.342789244; // metres, π · 6378137
        private const int TileSize = 256;
        private readonly int _minLevel;
        private readonly int _maxLevel;

        public GlobalSphericalMercator(int minLevel, int maxLevel)
        {
            _minLevel = minLevel;
            _maxLevel = maxLevel;
        }

        // Tiles of the level whose resolution (metres per pixel) is nearest, covering the extent.
        public IEnumerable<TileInfo> GetTileInfos(Extent extent, double resolution)
        {
            var level = _minLevel;
            for (var l = _minLevel + 1; l <= _maxLevel; l++)
            {
                if (Math.Abs(Resolution(l) - resolution) < Math.Abs(Resolution(level) - resolution))
                    level = l;
            }

            var tileWorld = TileSize * Resolution(level);
            var count = 1 << level;
            int Index(double worldFromOrigin) => Math.Max(0, Math.Min(count - 1, (int)Math.Floor(worldFromOrigin / tileWorld)));

            int minCol = Index(extent.MinX + HalfWorld), maxCol = Index(extent.MaxX + HalfWorld);
            int minRow = Index(HalfWorld - extent.MaxY), maxRow = Index(HalfWorld - extent.MinY);
            for (var row = minRow; row <= maxRow; row++)
            {
                for (var col = minCol; col <= maxCol; col++)
                {
                    yield return new TileInfo
                    {
                        Extent = new Extent(col * tileWorld - HalfWorld, HalfWorld - (row + 1) * tileWorld,
                                            (col + 1) * tileWorld - HalfWorld, HalfWorld - row * tileWorld)
                    };
                }
            }
        }

        private static double Resolution(int level) => 2 * HalfWorld / TileSize / (1 << level);
    }
}
