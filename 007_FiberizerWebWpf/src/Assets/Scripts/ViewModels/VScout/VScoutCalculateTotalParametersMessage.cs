/*
 * An empty message type, so only its type conveys meaning to a receiver.
 */
namespace FiberizerWeb.ViewModels.VScout
{
    public class VScoutCalculateTotalParametersMessage
    {
        public VScoutCalculateTotalParametersMessage()
        {
        }
    }
}
