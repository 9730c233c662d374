/*
 * Message that carries one VScoutConnectorViewModel to its subscribers.
 */
namespace FiberizerWeb.ViewModels.VScout
{
    public class VScoutMergedEventChangedMessage
    {
        public VScoutConnectorViewModel VScoutConnectorViewModel { get; set; }
    }
}
