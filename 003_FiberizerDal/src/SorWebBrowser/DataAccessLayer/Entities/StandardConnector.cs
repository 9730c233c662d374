/*
 * Reference data for a connector type, keyed by its type name of at most 50 characters, with an
 * optional output port count and unbounded parameter text.
 */
using Fiberizer.Dal;
using System.ComponentModel.DataAnnotations;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    [PlatformAwareTable("StandardConnectors")]
    [System.Data.Services.Common.DataServiceKey("Type")]
    public class StandardConnector
    {
        [Key]
        [MaxLength(50)]
        public string Type { get; set; }

        public int? NumberOfOutputPorts { get; set; }

        [MaxLength]
        public string Parameters { get; set; }
    }
}
