/*
 * Measurement states with fixed integer values; Failed is zero, the default.
 */
namespace RtuApi.Shared.Models
{
    public enum ApiMeasurementStatus
    {
        Failed = 0,
        Started = 1,
        Finished = 2
    }
}
