/*
 * Defines a run of link-map events by begin and end indices and decides which events and which
 * fibers fall within it.
 */
namespace FiberizerWeb.ViewModels.VScout
{
    public class LinkMapSpan
    {
        public int BeginIndex { get; set; }
        public int EndIndex { get; set; }
        public bool IncludeBeginEvent { get; set; }
        public bool IncludeEndEvent { get; set; }
        public double BeginCompensatedLoss { get; set; }
        public double EndCompensatedLoss { get; set; }

        public bool HasElement(int index)
        {
            // Boundary events count only when their include flag is set. E.g. with begin 2 and end
            // 5 and no flags, the span holds events 3 and 4.
            return ((index > BeginIndex) || (IncludeBeginEvent && index == BeginIndex)) &&
                   ((index < EndIndex) || (IncludeEndEvent && index == EndIndex));
        }

        public bool HasFiber(int eventOnTheLeftIndex)
        {
            // A fiber is named by the event on its left, so begin 2 and end 5 hold fibers 2, 3 and
            // 4.
            return eventOnTheLeftIndex >= BeginIndex && eventOnTheLeftIndex < EndIndex;
        }
    }
}
