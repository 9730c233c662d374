/*
 * Monitoring state of one port on a remote unit. The key is the unit Id together with the port
 * number, so each number can appear only once per unit. State is text of at most 16 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using FiberizerApi.DAL.Entities.UserNetwork2;
using Fiberizer.Dal;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    [DataContract]
    [PlatformAwareTable("RtuPorts")]
    public class RtuPort
    {
        /// <summary>
        /// First part of the composite key and the foreign key to Rtu. The Column order values 0
        /// and 1 set the key order, which Entity Framework needs for a composite key defined by
        /// attributes.
        /// </summary>
        [DataMember]
        [Key]
        [Column(Order = 0)]
        [ForeignKey("Rtu")]
        public Guid RtuId { get; set; }

        public Rtu Rtu { get; set; }

        [Key]
        [Column(Order = 1)]
        [DataMember]
        public int PortNumber { get; set; }
        
        [Column(Order = 2)]
        [DataMember]
        [MaxLength(16)]
        public string State { get; set; }

        [Column(Order = 3)]
        [DataMember]
        public int Period { get; set; }

        [Column(Order = 4)]
        [DataMember]
        public DateTime? LastSucceeded { get; set; }

        [Column(Order = 5)]
        [DataMember]
        public DateTime? LastFailed { get; set; }

        /// <summary>
        /// A nullable file id with no navigation property, so this class alone sets up no
        /// relationship for it.
        /// </summary>
        [Column(Order = 6)]
        [DataMember]
        public Guid? BaseSorFileId { get; set; }
    }
}
