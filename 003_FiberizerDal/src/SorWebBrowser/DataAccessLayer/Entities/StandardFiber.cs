/*
 * Reference data for a fiber type, keyed by its type name of at most 50 characters, with its
 * parameters kept as unbounded text.
 */
using Fiberizer.Dal;
using System.ComponentModel.DataAnnotations;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    [PlatformAwareTable("StandardFibers")] 
    [System.Data.Services.Common.DataServiceKey("Type")]
    public class StandardFiber
    {
        [Key]
        [MaxLength(50)]
        public string Type { get; set; }

        [MaxLength]
        public string Parameters { get; set; }
    }
}
