/*
 * One bound of a span, given by an index, a position, or neither.
 */
namespace FiberizerShared.Abstract
{
    public class AnalyseSetSpan
    {
        public int? Index { get; set; }

        public double? Position { get; set; }
    }
}
