/*
 * Wraps one connector view model so it can be passed as a message.
 */
namespace FiberizerWeb.ViewModels.VScout
{
    public class VScoutConnectorAddEventMessage
    {
        public VScoutConnectorViewModel VScoutConnectorViewModel { get; set; }
    }
}
