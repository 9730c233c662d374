/*
 * Team member user name with a role.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiProjectTeamMember
    {
        public string UserName { get; set; }

        public ApiUserRole Role { get; set; }
    }
}
