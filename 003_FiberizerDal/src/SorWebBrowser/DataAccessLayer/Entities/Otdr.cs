/*
 * An instrument record owned by an account, stored in its own table and exposed through data
 * contract serialization. Identifying strings are capped at 255 characters, Lmaxs, Lress and Tps
 * at 1024, Parameters at 2048, while RealOtdrTl1ServiceParameters has no limit.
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
    [PlatformAwareTable("Otdrs")]
    [System.Data.Services.Common.DataServiceKey("Id")]
    public class Otdr
    {
        [Key]
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        [MaxLength(255)]
        public string SupplierName { get; set; }

        [DataMember]
        [MaxLength(255)]
        public string OpticalModuleSerialNumber { get; set; }

        [DataMember]
        [MaxLength(255)]
        public string MainframeId { get; set; }

        /// <summary>
        /// Nullable, so a record can be saved without this limit instead of storing zero.
        /// </summary>
        [DataMember]
        public int? MaxNumberOfSamplingPoints { get; set; }

        [DataMember]
        [MaxLength(2048)]
        public string Parameters { get; set; }

        [DataMember]
        [MaxLength(1024)]
        public string Lmaxs { get; set; }

        [DataMember]
        [MaxLength(1024)]
        public string Lress { get; set; }

        [DataMember]
        [MaxLength(1024)]
        public string Tps { get; set; }

        /// <summary>
        /// Nullable, so the purchase date may be left unrecorded.
        /// </summary>
        [DataMember]
        public DateTime? DateOfPurchase { get; set; }

        [DataMember]
        public bool IsReal { get; set; }

        [DataMember]
        [MaxLength]
        public string RealOtdrTl1ServiceParameters { get; set; }

        /// <summary>
        /// A byte, so the period can only range from 0 to 255 months.
        /// </summary>
        [DataMember]
        public byte CheckPeriodInMonths { get; set; }

        [DataMember]
        [MaxLength(255)]
        public string SoftwareVersion { get; set; }

        [DataMember]
        public double InnerFiberLengthInMeters { get; set; }

        
        
        public Account Account { get; set; }

        /// <summary>
        /// Neither AccountId nor Account has a DataMember, so serialized copies omit the owning
        /// account.
        /// </summary>
        public Guid AccountId { get; set; }

    }
}
