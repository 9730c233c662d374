/*
 * Names three ways analysis thresholds may be set.
 */
namespace FiberizerApi.Shared.Models
{
    public enum ApiAnalyzeThesholdMode
    {
        FromSor,
        AutoMinimal,
        Custom,
    }
}
