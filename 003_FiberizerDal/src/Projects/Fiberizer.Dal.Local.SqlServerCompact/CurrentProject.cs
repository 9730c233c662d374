/*
 * Holds the user and account ids of the current project, copied from a UserAccount entity by
 * FromUserAccount.
 */
using System;
using FiberizerWeb.Site.DataAccessLayer.Entities;

namespace Fiberizer.Dal.Models
{
    public class CurrentProject
    {
        /// <summary>
        /// Reads both ids straight from the entity, so a null userAccount throws
        /// NullReferenceException.
        /// </summary>
        public static CurrentProject FromUserAccount(UserAccount userAccount)
        {
            return new CurrentProject { AccountId = userAccount.AccountId, UserId = userAccount.UserId };
        }

        public Guid UserId { get; set; }

        public Guid AccountId { get; set; }
    }
}
