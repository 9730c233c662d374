/*
 * Holds one wavelength's span totals (length, loss, ORL and latency), with validity flags for
 * length, loss and ORL but none for latency.
 */
namespace FiberizerWeb.ViewModels.VScout
{
    public class SpanTotalItem
    {
        public int Wavelength { get; set; }
        public double Length { get; set; }
        public bool IsValidLength { get; set; }
        public double Loss { get; set; }
        public bool IsValidLoss { get; set; }
        public double Orl { get; set; }
        public bool IsValidOrl { get; set; }
        public double Latency { get; set; }
    }
}
