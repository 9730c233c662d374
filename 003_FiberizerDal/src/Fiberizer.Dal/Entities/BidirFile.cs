/*
 * File subtype stored in the shared file.Files table; Accept sends the visitor to its Visit
 * overload for BidirFile.
 */
namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
	using System.Data.Services.Common;

	using Fiberizer.Dal;

	using FiberizerApi.DAL.Entities.UserNetwork;

	[PlatformAwareTable("file.Files")]
	[DataServiceKey("Id")]
	public class BidirFile : File
	{
		public override void Accept(IFileVisitor v)
		{
			v.Visit(this);
		}
	}
}
