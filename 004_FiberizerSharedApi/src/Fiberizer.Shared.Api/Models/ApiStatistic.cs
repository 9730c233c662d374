/*
 * Holds a single event name.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiStatistic
    {
        public string EventName { get; set; }
    }
}
