/*
 * File subtype in the shared file.Files table, tied to a ProtoCable through ProtoCableId; Accept
 * sends the visitor to its Visit overload for CableInstanceFile.
 */
namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
	using System;
	using System.Data.Services.Common;
	using System.Runtime.Serialization;

	using Fiberizer.Dal;

	using FiberizerApi.DAL.Entities.UserNetwork;

	[PlatformAwareTable("file.Files")]
	[DataServiceKey("Id")]
	public class CableInstanceFile : File
	{
		public override void Accept(IFileVisitor v)
		{
			v.Visit(this);
		}

		public ProtoCable ProtoCable { get; set; }

		[DataMember]
		public Guid ProtoCableId { get; set; }
	}
}
