/*
 * A stored route whose cable and end-location ids live in JSON text columns. BeforeRead parses
 * them into the unmapped Cables and EndLocations lists, which the data contract sends in place of
 * the raw text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Fiberizer.Dal;
using Newtonsoft.Json;

namespace FiberizerApi.DAL.Entities.UserNetwork
{
    [DataContract]
    [PlatformAwareTable("net.Routes")]
    public class NetRoute
    {
        [Key]
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        [MaxLength(255)]
        public string Name { get; set; }

        /// <summary>
        /// JSON list of the cable ids along the route.
        /// </summary>
        [MaxLength]
        public string RouteData { get; set; }

        /// <summary>
        /// JSON list of the ids of the route's end locations.
        /// </summary>
        [MaxLength]
        public string AdditionalData { get; set; }

        [DataMember]
        public Guid AccountId { get; set; }

        [NotMapped]
        [DataMember]
        public List<string> Cables { get; set; }

        [NotMapped]
        [DataMember]
        public List<Guid> EndLocations { get; set; }

        /// <summary>
        /// Must run after loading for the lists to be filled; a null column gives an empty list.
        /// </summary>
        public void BeforeRead()
        {
            Cables = JsonConvert.DeserializeObject<List<string>>(RouteData ?? "[]");
            EndLocations = JsonConvert.DeserializeObject<List<Guid>>(AdditionalData ?? "[]");
        }
    }
}
