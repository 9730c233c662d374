/*
 * A named filter saved per account, with its definition kept as unbounded text in Body. AccountId
 * has no DataMember, so serialized filters do not carry their owner.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Fiberizer.Dal;
using Newtonsoft.Json;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    [DataContract]
    [PlatformAwareTable("Filters")]
    [System.Data.Services.Common.DataServiceKey("Id")]
    public class Filter
    {

        [Key]
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        [MaxLength(255)]
        public string Name { get; set; }

        

        [DataMember]
        [MaxLength]
        public string Body { get; set; }

        
        
        public Account Account { get; set; }

        public Guid AccountId { get; set; }

    }
}
