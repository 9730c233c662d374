/*
 * Current user name and whether the session is anonymous.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiAuthInfo
    {
        public string User { get; set; }

        public bool IsAnonymous { get; set; }
    }
}
