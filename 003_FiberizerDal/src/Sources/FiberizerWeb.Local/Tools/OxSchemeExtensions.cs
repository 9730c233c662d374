using Brasazo.SorExaminer.DomainModel.Sor;
using Fiberizer.Dal.Utils;
using FiberizerApi.Shared.Models.LinkMap;
using SchemeEditorShared.V2;

namespace FiberizerWeb.Site.Tools
{
    /// <summary>
    /// The network scheme (.oxscheme) of a trace or of a link map.
    /// </summary>
    public static class OxSchemeExtensions
    {
        public static Scheme ToOxScheme(this SorData sorData)
        {
            return new OxSchemeFromSorGenerator(sorData).GetOxScheme();
        }

        public static Scheme ToOxScheme(this ApiLinkMap linkMap)
        {
            return new OxSchemeFromLinkMapGenerator(linkMap).GetOxScheme();
        }
    }
}
