/*
 * A named fiber type of an account, with its optical value rows in FiberParams; the name is
 * required and at most 255 characters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Fiberizer.Dal;

namespace FiberizerApi.DAL.Entities.UserNetwork2
{
    [PlatformAwareTable("net.FiberTypes")]
    public class FiberType
    {
        [Key]
        public Guid Id { get; set; }

        [Required]
        [MaxLength(255)]
        public string Name { get; set; }

        public Guid AccountId { get; set; }

        public List<FiberParam> FiberParams { get; set; }
    }
}
