/*
 * Per-user settings stored in one XML text column. DataXml serializes the in-memory Data object on
 * each read and parses a new one on each write. SamplesWasCreated and PageSize are unmapped
 * pass-throughs into Data, so they throw NullReferenceException while Data is null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Xml.Linq;
using Fiberizer.Dal;
using Fiberizer.Dal.Utils;
using FiberizerShared;

namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
    [PlatformAwareTable("UserSettings")]
    [System.Data.Services.Common.DataServiceKey("Id")]
    public class UserSetting
    {
        [Key]
        public Guid Id { get; set; }

        public User User { get; set; }

        [NotMapped]
        public bool SamplesWasCreated
        {
            get
            {
                return Data.SamplesWasCreated;
            }
            set 
            {
                Data.SamplesWasCreated = value;
            }
        }

        [NotMapped]
        public int PageSize
        {
            get
            {
                return Data.PageSize;
            }
            set
            {
                Data.PageSize = value;
            }
        }

        /// <summary>
        /// The only mapped settings column, so the setter is the one place Data gets filled from
        /// stored text. Malformed XML makes XDocument.Parse throw.
        /// </summary>
        [MaxLength]
        public string DataXml
        {
            get { return XDocumentSerializer.SerializeToXml(Data).ToString(); }
            set { Data = XDocumentSerializer.DeserializeFromXml<UserSettingsData>(XDocument.Parse(value)); }
        }

        [NotMapped]
        public UserSettingsData Data { get; set; }
    }
}
