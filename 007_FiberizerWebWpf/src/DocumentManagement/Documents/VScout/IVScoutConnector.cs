/*
 * Connector element contract: read-only Loss and Reflectance that may be null, plus a settable
 * type, Index2, IndexReversed2 and an OutOfSpanWithEventLoss flag.
 */
using FiberizerWeb.ViewModels.VScout;

namespace FiberizerWeb.DocumentManagement.Documents.VScout
{
    public interface IVScoutConnector : IVScoutElement
    {
        double? Loss { get; }
        double? Reflectance { get; }
        ConnectorType Type { get; set; }
        string Index2 { get; set; }
        bool OutOfSpanWithEventLoss { get; set; }
        string IndexReversed2 { get; set; }
    }
}
