/*
 * ORL and total loss values.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiSorCalculate
    {
        public double Orl { get; set; }

        public double TotalLoss { get; set; }
    }
}
