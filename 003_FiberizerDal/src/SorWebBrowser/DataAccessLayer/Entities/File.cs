/*
 * Abstract base for stored file entities: each subtype is mapped to the same file table, and
 * visitors pick the concrete type through Accept. The file content lives in a separate required
 * FileBody entity, which must be loaded before any data accessor is called, or the accessor throws
 * InvalidOperationException. Writes go through SetData or SetUnzippedData, which stamp one UTC
 * time on both the file and its body unless asked not to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;
using Fiberizer.Dal;
using Fiberizer.Dal.Context.Helper;
using Fiberizer.Dal.Utils;
using System.Linq;
using Newtonsoft.Json;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    /// <summary>
    /// The KnownType list lets the data contract serializer accept each listed subtype where a File
    /// is declared, so a new subtype must be added here to serialize. IsReference writes an object
    /// reached twice as one shared reference instead of a duplicate.
    /// </summary>
    [PlatformAwareTable("file.Files")]
    [DataContract(IsReference = true)]
    [KnownType(typeof(SorFile))]
    [KnownType(typeof(PdfFile))]
    [KnownType(typeof(OxSchemeFile))]
    [KnownType(typeof(BidirFile))]
    [KnownType(typeof(ExcelFile))]
    [KnownType(typeof(CompareManyFile))]
    [KnownType(typeof(CableInstanceFile))]
    [KnownType(typeof(FiberscopeFile))]
    [KnownType(typeof(OpticalTesterFile))]
    [KnownType(typeof(LinkMapFile))]
    [System.Data.Services.Common.DataServiceKey("Id")]
    public abstract class File
    {
        public abstract void Accept(IFileVisitor v);

        [DataMember]
        [Key]
        public Guid Id { get; set; }

        [DataMember]
        [MaxLength(255)]
        public string Name { get; set; }
        [MaxLength(400)]
        public string NameForNaturalSort { get; set; }

        /// <summary>
        /// The content entity is required, and the data methods below refuse to work while it is
        /// not loaded.
        /// </summary>
        [Required]
        public FileBody FileBody { get; set; }

        
        public Account Account { get; set; }

        /// <summary>
        /// AccountId, ParentTagId and FilePath form one unique index in that column order (1, 2,
        /// 3), so the same path cannot appear twice under one parent tag within an account.
        /// </summary>
        [Index("IX_AccountAndFilePathAndParentTagIdUniqueIndex", 1, IsUnique = true)]
        [DataMember]
        public Guid AccountId { get; set; }

        [MaxLength(800)]
        [Index("IX_AccountAndFilePathAndParentTagIdUniqueIndex", 3, IsUnique = true)]
        public string FilePath { get; set; }

        [DataMember]
        [DateTimeKind(DateTimeKind.Utc)]
        public DateTime LastModified { get; set; }

        [DataMember]
        [DateTimeKind(DateTimeKind.Utc)]
        public DateTime AddedDateTime { get; set; }

        [DataMember]
        [Index("IX_AccountAndFilePathAndParentTagIdUniqueIndex", 2, IsUnique = true)]
        public Guid? ParentTagId { get; set; }

        public Tag ParentTag { get; set; }

        /// <summary>
        /// The inverse mapping is crossed: LeftRelations holds relations where this file is the
        /// RightFile, and RightRelations holds those where it is the LeftFile.
        /// </summary>
        [DataMember]
        [InverseProperty("RightFile")]
        public ICollection<Relation> LeftRelations { get; set; }

        [DataMember]
        [InverseProperty("LeftFile")]
        public ICollection<Relation> RightRelations { get; set; }

        [DataMember]
        [MaxLength]
        public string UiParameters { get; set; }

        public List<ReportTemplate> Reports { get; set; }

        public List<DefaultReportTemplate> DefaultReports { get; set; }

        /// <summary>
        /// Unzips the given bytes into the body, failing before any change if the body is not
        /// loaded. Pass ignoreSetLastModified as true to keep both existing timestamps.
        /// </summary>
        public void SetData(byte[] zippedData, bool ignoreSetLastModified = false)
        {
            if (FileBody == null)
            {
                throw new InvalidOperationException("file body should be loaded");
            }
            FileBody.UnzippedData = ZipUtility.Unzip(zippedData);
            SetLastModified(ignoreSetLastModified);
        }

        public void SetUnzippedData(byte[] unzippedData, bool ignoreSetLastModified = false)
        {
            if (FileBody == null)
            {
                throw new InvalidOperationException("file body should be loaded");
            }
            FileBody.UnzippedData = unzippedData;
            SetLastModified(ignoreSetLastModified);
        }

        /// <summary>
        /// Zips the body content again on every call; GetUnzippedData returns the raw bytes without
        /// that cost.
        /// </summary>
        public byte[] GetData()
        {
            if (FileBody == null)
            {
                throw new InvalidOperationException("file body should be loaded");
            }

            return ZipUtility.Zip(FileBody.UnzippedData);
        }

        public byte[] GetUnzippedData()
        {
            if (FileBody == null)
            {
                throw new InvalidOperationException("file body should be loaded");
            }

            return FileBody.UnzippedData;
        }

        /// <summary>
        /// Captures UtcNow once and writes it to both the file and its body, so the two
        /// LastModified values match exactly rather than differing by the time between two clock
        /// reads.
        /// </summary>
        private void SetLastModified(bool ignoreSetLastModified)
        {
            if (!ignoreSetLastModified)
            {
                var utcNow = DateTime.UtcNow;
                LastModified = utcNow;
                FileBody.LastModified = utcNow;
            }
        }
    }
}
