/*
 * Stored location record holding only its id and owning account, both sent when serialized as a
 * data contract.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Fiberizer.Dal;

namespace FiberizerApi.DAL.Entities.UserNetwork
{
    [DataContract]
    [PlatformAwareTable("Locations")]
    public class Location
    {
        [Key]
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public Guid AccountId { get; set; }
    }
}
