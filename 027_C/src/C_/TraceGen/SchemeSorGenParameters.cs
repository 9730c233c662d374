namespace FiberizerShared
{
    /// <summary>
    /// End-to-end parameters of a scheme, found by the depth-first search over the simulated network
    /// </summary>
    public class SchemeSorGenParameters
    {
        public double EndToEndLengthInKm { get; set; }
        public double EndToEndLoss { get; set; }
        public double MeanBackscatterCoefficient { get; set; }
        public double MeanRefractiveIndex { get; set; }
    }
}
