/*
 * Login request with user, password and a remember-me flag.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiAuthLogin
    {
        public string User { get; set; }

        public string Password { get; set; }
        
        public bool RememberMe { get; set; }
    }
}
