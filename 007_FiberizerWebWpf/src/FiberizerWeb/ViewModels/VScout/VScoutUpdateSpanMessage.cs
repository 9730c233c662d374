/*
 * Message whose Status names one of four span updates: begin or end index, or begin or end
 * event-loss inclusion.
 */
namespace FiberizerWeb.ViewModels.VScout
{
    public class VScoutUpdateSpanMessage
    {
        public UpdateSpanStatus Status { get; set; }

        public enum UpdateSpanStatus
        {
            BeginIndex,
            BeginIncludesEventLoss,
            EndIndex,
            EndIncludesEventLoss
        }
    }
}
