/*
 * Three numeric thresholds grouped for analysis settings.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiAnalyzeTheshold
    {
        public double EventLossThreshold { get; set; }
        public double ReflectanceThreshold { get; set; }
        public double EndOfFiberThreshold { get; set; }
    }
}
