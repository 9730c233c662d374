/*
 * Name, type and description of one dynamic field.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiDynamicField
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public string Description { get; set; }
    }
}
