/*
 * Span distance, total loss and optical return loss.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiSpanInfo
    {
        public double Distance { get; set; }
        public double TotalLoss { get; set; }
        public double OpticalReturnLoss { get; set; }
    }
}
