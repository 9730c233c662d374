/*
 * A named report template owned by an account, with its content in a separate required
 * ReportTemplateBody entity. ReportFiles lists the files linked to this template, and File holds
 * the opposite Reports list.
 */
using Fiberizer.Dal;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Fiberizer.Dal.Utils;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    [PlatformAwareTable("ReportTemplate")]
    [System.Data.Services.Common.DataServiceKey("Id")]
    public class ReportTemplate
    {
        [Key]
        public Guid Id { get; set; }

        
        /// <summary>
        /// Column 2 of a unique index whose column 1 is AccountId, so one account cannot hold two
        /// templates with the same name.
        /// </summary>
        [MaxLength(255)]
        [Index("IX_ReportTemplateAccountIdAndNameUniqueIndex", 2, IsUnique = true)]
        public virtual string Name { get; set; }

        
        
        public Account Account { get; set; }

        
        [Index("IX_ReportTemplateAccountIdAndNameUniqueIndex", 1, IsUnique = true)]
        public Guid AccountId { get; set; }

        
        
        /// <summary>
        /// A byte code, so the template type ranges from 0 to 255.
        /// </summary>
        [Required]
        public byte TemplateType { get; set; }

        
        
        [Required]
        public ReportTemplateBody Body { get; set; }

        
        public List<File> ReportFiles { get; set; }
    }
}
