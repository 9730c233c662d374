/*
 * ORL and total loss that INativeFeatures.SorCalculate returns for one trace.
 */
namespace FiberizerShared
{
    public class SorCalculateData
    {
        public double Orl { get; set; }

        public double TotalLoss { get; set; }
    }
}
