/*
 * Join entity linking one User to one Account with a role byte and a default flag. UserRoleEx
 * turns a stored role byte into ApiUserRole.
 */
namespace FiberizerWeb.Site.DataAccessLayer.Entities
{
	using System;
	using System.ComponentModel.DataAnnotations;
	using System.Data.Services.Common;
	using System.Linq;

	using Fiberizer.Dal;

	using FiberizerApi.Shared.Models;

	[DataServiceKey("Id")]
	[PlatformAwareTable("UserAccounts")]
	public class UserAccount
	{
		[Key]
		public Guid Id { get; set; }

		public User User { get; set; }

		public Guid UserId { get; set; }

		public Account Account { get; set; }

		public Guid AccountId { get; set; }

		public byte RoleType { get; set; }

		public bool IsDefault { get; set; }
	}

	public static class UserRoleEx
	{
		public static ApiUserRole ToUserRole(this byte userRole)
		{
			// Single throws when the byte matches no ApiUserRole member, or more than one.
			return Enum.GetValues(typeof(ApiUserRole)).Cast<ApiUserRole>().ToList().Single(x => (int)x == userRole);
		}
	}
}
