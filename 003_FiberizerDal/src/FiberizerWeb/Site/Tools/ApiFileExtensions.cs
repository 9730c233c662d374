/*
 * Turns the raw bytes of optical tester and link map files into their API models. Each method is a
 * typed call to DeserializeFromBytesJson, so the bytes must hold JSON of that model.
 */
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerApi.Shared.Models.OpticalTester;
using InventoryProj.Common.PCL.Utils;

namespace FiberizerWeb.Site.Tools
{
    /// <summary>
    /// The JSON bodies of .oxlts and .lmap files.
    /// </summary>
    public static class ApiFileExtensions
    {
        public static ApiOpticalTester ToApiOlts(this byte[] data)
        {
            return data.DeserializeFromBytesJson<ApiOpticalTester>();
        }

        public static ApiLinkMap ToApiLinkMap(this byte[] data)
        {
            return data.DeserializeFromBytesJson<ApiLinkMap>();
        }
    }
}
