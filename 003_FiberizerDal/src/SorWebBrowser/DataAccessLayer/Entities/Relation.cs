/*
 * Links two file entities as a pair tagged with a byte Type code. Both sides are required, and
 * File maps them back through its crossed inverse properties. Id is the key but has no DataMember,
 * so serialized relations carry no Id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Fiberizer.Dal;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    [DataContract]
    [PlatformAwareTable("Relations")]
    [System.Data.Services.Common.DataServiceKey("Id")]
    public class Relation
    {
        [Key]
        public Guid Id { get; set; }

        [DataMember]
        public byte Type { get; set; }

        [DataMember]
        [Required]
        public File LeftFile { get; set; }

        [DataMember]
        [Required]
        public File RightFile { get; set; }

        
        /// <summary>
        /// Foreign keys for LeftFile and RightFile, matched to them by the navigation-name-plus-Id
        /// convention.
        /// </summary>
        public Guid LeftFileId { get; set; }
        
        public Guid RightFileId { get; set; }
    }
}
