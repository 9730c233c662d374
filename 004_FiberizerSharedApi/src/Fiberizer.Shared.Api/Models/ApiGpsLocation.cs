/*
 * Latitude and longitude held as public fields, not properties.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiGpsLocation
    {
        public double Latitude;
        public double Longitude;
    }
}
