namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
	using System;
	using System.ComponentModel.DataAnnotations;
	using System.ComponentModel.DataAnnotations.Schema;
	using System.Data.Services.Common;

	using Fiberizer.Dal;
	using Fiberizer.Dal.Context.Helper;

	/// <summary>
	/// PERF: Kinda necessary. Maybe we can use EF's Include(x=>x.File.^...) here to extract the required fields only. But still without this entity there's no simple way to exclude Body from the queries.
	/// </summary>
	[DataServiceKey("Id")]
	[PlatformAwareTable("FileBodies")]
	public class FileBody
	{
		[Key]
		public Guid Id { get; set; }

		[Required]
		public File File { get; set; }

		[DateTimeKind(DateTimeKind.Utc)]
		public DateTime LastModified { get; set; }

		[NotMapped]
		internal byte[] UnzippedData { get; set; }
	}
}
