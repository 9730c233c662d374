/*
 * A file subtype that adds measurement metadata to the common file fields and is stored in the
 * shared file table. It can be bound to a route with a fiber number and direction, the same fields
 * a unit's route connection uses. It can also carry GPS coordinates, a cable id and a location id.
 */
using Fiberizer.Dal;
using System.ComponentModel.DataAnnotations;

using System;
using FiberizerApi.DAL.Entities.UserNetwork2;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    [PlatformAwareTable("file.Files")]
    
    [System.Data.Services.Common.DataServiceKey("Id")]
    public class SorFile : File
    {
        [MaxLength(255)]
        public string OpticalModuleSerialNumber { get; set; }

        [MaxLength(255)]
        public string OtdrMainframeId { get; set; }

        public double NominalWaveLength { get; set; }

        public bool IsForeign { get; set; }
        
        /// <summary>
        /// Latitude and longitude are separately nullable, so either can be present without the
        /// other.
        /// </summary>
        public double? GpsLatitude { get; set; }
        
        public double? GpsLongitude { get; set; }
        
        /// <summary>
        /// CableId and LocationId are bare ids with no navigation property declared here.
        /// </summary>
        public Guid? CableId { get; set; }

        public Guid? LocationId { get; set; }

        public Route Route { get; set; }

        /// <summary>
        /// Nullable, so a file may exist without any route; Route is its navigation.
        /// </summary>
        public Guid? RouteId { get; set; }

        public int? FiberNumber { get; set; }

        public bool InverseDirection { get; set; }

        public override void Accept(IFileVisitor v)
        {
            v.Visit(this);
        }
    }
}
