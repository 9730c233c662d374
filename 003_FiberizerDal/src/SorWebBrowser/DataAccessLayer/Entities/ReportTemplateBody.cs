/*
 * Holds a template's content in zipped form in Data, and requires the template that owns it.
 */
using Fiberizer.Dal;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    [PlatformAwareTable("ReportTemplateBody")]
    [System.Data.Services.Common.DataServiceKey("Id")]
    public class ReportTemplateBody
    {
        [Key]
        public Guid Id { get; set; }

        
        [Required]
        public ReportTemplate Template { get; set; }

        [MaxLength]
        public byte[] Data { get; set; }

        /// <summary>
        /// Not mapped: each get unzips Data and each set zips the value into Data. Repeated reads
        /// therefore repeat the decompression, and only Data reaches the database.
        /// </summary>
        [NotMapped]
        public byte[] UnzippedData
        {
            get { return Fiberizer.Dal.Utils.ZipUtility.Unzip(Data); }
            set { Data = Fiberizer.Dal.Utils.ZipUtility.Zip(value); }
        }
    }
}
