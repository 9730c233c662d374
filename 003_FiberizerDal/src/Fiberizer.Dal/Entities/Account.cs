/*
 * Account entity in the Accounts table: Guid key, name capped at 255 characters, creation date
 * marked as UTC, and links to users through UserAccount rows.
 */
namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.DataAnnotations;
	using System.Data.Services.Common;

	using Fiberizer.Dal;
	using Fiberizer.Dal.Context.Helper;

	[DataServiceKey("Id")]
	[PlatformAwareTable("Accounts")]
	public class Account
	{
		[Key]
		public Guid Id { get; set; }

		[MaxLength(255)]
		public string Name { get; set; }

		[DateTimeKind(DateTimeKind.Utc)]
		public DateTime CreationDate { get; set; }

		public List<UserAccount> UserAccounts { get; set; }
	}
}
