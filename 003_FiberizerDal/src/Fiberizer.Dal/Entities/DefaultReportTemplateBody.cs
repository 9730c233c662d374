/*
 * Template body whose bytes are stored zipped in Data. UnzippedData is not mapped and goes through
 * ZipUtility on every get and set, so each read unzips again and each write replaces Data.
 */
namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
	using System;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;
	using System.Data.Services.Common;

	using Fiberizer.Dal;
	using Fiberizer.Dal.Utils;

	[PlatformAwareTable("DefaultReportTemplateBody")]
	[DataServiceKey("Id")]
	public class DefaultReportTemplateBody
	{
		[Key]
		public Guid Id { get; set; }

		[Required]
		public DefaultReportTemplate Template { get; set; }

		[MaxLength]
		public byte[] Data { get; set; }

		[NotMapped]
		public byte[] UnzippedData
		{
			get { return ZipUtility.Unzip(Data); }
			set { Data = ZipUtility.Zip(value); }
		}
	}
}
