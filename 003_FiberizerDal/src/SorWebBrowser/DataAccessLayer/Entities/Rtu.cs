/*
 * A remote unit owned by an account, stored in its own table with a fixed column order for its
 * scalar fields. It holds a list of port states and a list of route connections, each keyed by
 * this unit's Id together with a port number. Monitoring settings sit in the unbounded
 * MeasurementParameters text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using FiberizerApi.DAL.Entities.UserNetwork2;
using Fiberizer.Dal;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    [DataContract]
    [PlatformAwareTable("Rtus")]
    [System.Data.Services.Common.DataServiceKey("Id")]
    public class Rtu
    {
        [Key]
        [Column(Order = 0)]
        [DataMember]
        public Guid Id { get; set; }

        [Column(Order = 1)]
        [DataMember]
        [MaxLength(255)]
        public string Name { get; set; }

        [Column(Order = 2)]
        [DataMember]
        [MaxLength(255)]
        public string Address { get; set; }

        /// <summary>
        /// Nullable, so a unit may be saved without a port count.
        /// </summary>
        [Column(Order = 3)]
        [DataMember]
        public int? PortsCount { get; set; }

        [Column(Order = 4)]
        [DataMember]
        public bool IsMonitoringEnabled { get; set; }

        [DataMember]
        [Column(Order = 5)]
        [MaxLength]
        public string MeasurementParameters { get; set; }

        [Column(Order = 6)]
        [DataMember]
        [MaxLength(255)]
        public string OpticalModuleSerialNumber { get; set; }

        [Column(Order = 7)]
        [DataMember]
        [MaxLength(255)]
        public string MainframeId { get; set; }

        /// <summary>
        /// Each connection and port entry is keyed by this unit's Id together with a port number,
        /// so every port number appears at most once in each list.
        /// </summary>
        [DataMember]
        public List<RtuRouteConnection> Connections { get; set; }

        [DataMember]
        public List<RtuPort> Ports { get; set; }

        public Account Account { get; set; }

        /// <summary>
        /// AccountId has no DataMember, so serialized units do not show which account owns them.
        /// </summary>
        public Guid AccountId { get; set; }
    }
}
