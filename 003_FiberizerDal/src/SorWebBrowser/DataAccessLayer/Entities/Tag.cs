/*
 * A tag owned by an account that forms a tree: each tag may point to a parent and lists its child
 * tags and child files. AccountId, ParentTag_Id and TagPath form a unique index, built like the
 * one on files, so a tag path cannot repeat under the same parent within an account.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Fiberizer.Dal;
using FiberizerWeb.Site.DataAccessLayer.Entities;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    [PlatformAwareTable("Tags")]
    [System.Data.Services.Common.DataServiceKey("Id")]
    public class Tag
    {
        [Key]
        public Guid Id { get; set; }

        [MaxLength(255)]
        public virtual string Name { get; set; }

        [MaxLength(400)]
        public string NameForNaturalSort { get; set; }

        public Account Account { get; set; }

        [Index("IX_AccountAndTagPathAndParentTagIdUniqueIndex", 1, IsUnique = true)]
        public Guid AccountId { get; set; }

        [MaxLength(800)]
        [Index("IX_AccountAndTagPathAndParentTagIdUniqueIndex", 3, IsUnique = true)]
        public string TagPath { get; set; }

        /// <summary>
        /// The foreign key is named ParentTag_Id with an underscore, unlike ParentTagId on File;
        /// code and queries must use this exact name.
        /// </summary>
        [ForeignKey("ParentTag_Id")]
        public Tag ParentTag { get; set; }

        [Index("IX_AccountAndTagPathAndParentTagIdUniqueIndex", 2, IsUnique = true)]
        public Guid? ParentTag_Id { get; set; }

        public List<Tag> ChildTags { get; set; }

        public List<File> ChildFiles { get; set; }
    }
}
