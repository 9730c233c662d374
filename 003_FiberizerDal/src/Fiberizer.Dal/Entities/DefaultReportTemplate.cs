namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.DataAnnotations;
	using System.Data.Services.Common;

	using Fiberizer.Dal;

	[PlatformAwareTable("DefaultReportTemplate")]
	[DataServiceKey("Id")]
	public class DefaultReportTemplate
	{
		[Key]
		public Guid Id { get; set; }

		[MaxLength(255)]
		public virtual string Name { get; set; }

		[Required]
		public byte TemplateType { get; set; }

		[MaxLength(16)]
		public string Version { get; set; }

		/// <summary>
		/// Currently matching <see cref="FiberizerShared.CultureInfoEx"/> values, not '-'-separated. Though, maximum length is different now (8, not 5) to support different localization approaches like 'en-us-custom'
		/// </summary>
		[MaxLength(8)]
		public string Locale { get; set; }

		[Required]
		public DefaultReportTemplateBody Body { get; set; }

		public List< File> ReportFiles { get; set; }

		public static bool IsDefaultReportId(Guid reportId)
		{
			return reportId.ToString().StartsWith("11111111-1111-1111-1111-");
		}
	}
}
