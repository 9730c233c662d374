/*
 * A named ODF kind with its port count and connector text; the name is required, and both strings
 * hold at most 255 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Fiberizer.Dal;

namespace FiberizerApi.DAL.Entities.UserNetwork2
{
    [PlatformAwareTable("net.OdfTypes")]
    public class OdfType
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        [MaxLength(255)]
        public string Name { get; set; }

        public int PortCount { get; set; }

        [MaxLength(255)]
        public string Connector { get; set; }
    }
}
