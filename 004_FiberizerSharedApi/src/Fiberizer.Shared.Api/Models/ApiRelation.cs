/*
 * Relation type byte and the related file.
 */
namespace FiberizerApi.Shared.Models
{
    public class ApiRelation
    {
        public byte Type { get; set; }

        public ApiFile File { get; set; }
    }
}
