/*
 * Results for one direction of a measurement; every value is nullable, so a missing reading stays
 * null.
 */
namespace FiberizerApi.Shared.Models.OpticalTester
{
    public class ApiOpticalTesterData
    {
        public double? InsertionLossdB { set; get; }
        public double? OpticalReturnLossPositivedB { set; get; }
        public double? ReferencePowerdBm { set; get; }
        public double? ThresholddBm { set; get; }
    }
}
