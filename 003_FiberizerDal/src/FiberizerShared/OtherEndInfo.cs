namespace FiberizerShared
{
    /// <summary>
    /// What an events template takes from the trace of the other end: its span begin offset and the markers (km) of its
    /// begin and end of fibre.
    /// </summary>
    public class OtherEndInfo
    {
        public double SpanBeginOffsetDistance { get; set; }

        public double[] BefingFiberDistances { get; set; }

        public double[] EndOfFiberDistances { get; set; }
    }
}
