/*
 * Pairs a link map with the span parameters changed on it.
 */
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerShared.Abstract;

namespace FiberizerApi.Shared.Models
{
    public class ApiChangeLinkMapSpanSettings
    {
        public ApiLinkMap LinkMap { get; set; }

        public ChangedLinkMapSpanParameters Parameters { get; set; }
    }
}
