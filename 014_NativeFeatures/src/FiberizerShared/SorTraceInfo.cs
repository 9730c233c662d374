/*
 * A named trace, as bytes, with its direction; INativeFeatures.BuildLinkMap takes a list of these.
 */
namespace FiberizerShared
{
    public class SorTraceInfo
    {
        public enum TraceDirection
        {
            Forward,
            Backward
        }

        public string Name { get; set; }

        public byte[] Data { get; set; }

        public TraceDirection Direction { get; set; }
    }
}
