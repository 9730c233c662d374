/*
 * Manages a user's projects, each being a UserAccount that links the user to an Account with a
 * role. Every public method opens its own OxDataContext, and the private overloads take a context
 * so a lookup and the change that follows share it. A project lookup goes through the user's
 * project query, so a project the user is not linked to is reported as not found. New projects are
 * created as an Account plus a Super-role link in one save.
 */
using FiberizerApi.DAL.Entities.UserNetwork;
using FiberizerApi.DAL.Entities.UserNetwork2;
using FiberizerApi.Shared.Models;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Fiberizer.Dal.Models;
namespace Fiberizer.Dal
{
    public class ProjectsRepository : IProjectsRepository
    {
        public List<UserAccount> GetUserProjects(Guid userId)
        {
            using (var c = new OxDataContext())
                return c.GetUserProjectsQuery(userId).ToList();
        }

        /// <summary>
        /// Returns whether a project was created together with the project list. Example: a user
        /// whose only link has a non-Super role gives a count of 0, so an unnamed project is
        /// created, the list is read again with two entries, and Item1 is true.
        /// </summary>
        public Tuple<bool, List<UserAccount>> GetUserProjectsCreateDefaultIfNeeded(Guid userId)
        {
            bool isCreated = false;
            var result = GetUserProjects(userId);
            if (result.Where(x => x.RoleType.ToUserRole() == ApiUserRole.Super).ToList().Count == 0)
            {
                CreateProject(userId, string.Empty);
                isCreated = true;
                result = GetUserProjects(userId);
            }
            return new Tuple<bool, List<UserAccount>>(isCreated, result);
        }

        public UserAccount GetUserProject(Guid userId, Guid projectId)
        {
            using (var c = new OxDataContext())
                return GetUserProject(c, userId, projectId);
        }

        private UserAccount GetUserProject(OxDataContext ctx, Guid userId, Guid projectId)
        {
            // SingleOrDefault throws if the user has more than one link to the same project.
            var result = ctx.GetUserProjectsQuery(userId).SingleOrDefault(x => x.AccountId == projectId);
            if (result == null)
                throw new NotFoundIdException("projectId");
            return result;
        }

        public UserAccount PatchUserProject(Guid userId, Guid projectId, PatchUserProject patch)
        {
            using (var ctx = new OxDataContext())
            {
                // Change detection is off, so the Name edit below is only saved because its
                // property is marked modified explicitly, and no other Account field is written.
                ctx.Configuration.AutoDetectChangesEnabled = false;
                ctx.Configuration.ValidateOnSaveEnabled = false;
                var userAccount = GetUserProject(ctx, userId, projectId);
                // Only the Super role may patch; when IncludeName is false, SaveChanges writes
                // nothing and the link is returned unchanged.
                if (userAccount.RoleType != (int)ApiUserRole.Super)
                    throw new ForbiddenException("you have no rights to rename this project");
                var accountEntry = ctx.Entry(userAccount.Account);
                if (patch.IncludeName)
                {
                    userAccount.Account.Name = patch.Name;
                    accountEntry.Property(p => p.Name).IsModified = true;
                }
                ctx.SaveChanges();
                return userAccount;
            }
        }

        public UserAccount CreateProject(Guid userId, string name)
        {
            using (var c = new OxDataContext())
            {
                var countOfUserAccounts = c.GetUserProjectsQuery(userId).Count(x => x.RoleType == (int)ApiUserRole.Super);
                // The new link becomes the default only when the user has no default link yet;
                // SingleOrDefault throws if more than one exists.
                var userAccount = c.UserAccounts.SingleOrDefault(x => x.UserId == userId && x.IsDefault);
                var account = new Account
                {
                    Id = Guid.NewGuid(),
                    Name = name,
                    CreationDate = DateTime.UtcNow
                };
                var newUserAccount = new UserAccount
                {
                    Id = Guid.NewGuid(),
                    UserId = userId,
                    Account = account,
                    IsDefault = userAccount == null,
                    RoleType = (int)ApiUserRole.Super
                };
                // Adding the link also adds the new Account through its navigation property, and
                // both are written by the one SaveChanges.
                c.UserAccounts.Add(newUserAccount);
                c.SaveChanges();
                return newUserAccount;
            }
        }

        /// <summary>
        /// Clears the project's content, then marks the Account for removal; this method does not
        /// call SaveChanges, so that removal is written only when the caller saves the context.
        /// </summary>
        private void DeleteProject(OxDataContext ctx, UserAccount userAccount)
        {
            ResetProject(ctx, userAccount);
            ctx.Accounts.Remove(userAccount.Account);
        }

        /// <summary>
        /// Files, tags and report templates are removed through the project's interceptor so its
        /// hooks see each deletion, and they are saved before the batch deletes of the remaining
        /// tables by AccountId.
        /// </summary>
        private void ResetProject(OxDataContext ctx, UserAccount userAccount)
        {
            var interceptor = new ODataInterceptors(userAccount.AccountId, ctx);
            var fileIds = ctx.Files.Where(x => x.AccountId == userAccount.AccountId).Select(x => x.Id).ToList();
            ctx.DoRemoveFiles(interceptor, userAccount.AccountId, fileIds);
            foreach (var tag in ctx.Tags.Where(x => x.AccountId == userAccount.AccountId).ToList())
            {
                interceptor.OnDeleteTag(tag);
                ctx.Tags.Remove(tag);
            }
            var Reports = ctx.ReportTemplates.Where(x => x.AccountId == userAccount.AccountId).ToList();
            interceptor.OnDeleteReports(Reports);
            foreach (var Report in Reports)
            {
                ctx.ReportTemplates.Remove(Report);
            }
            // Writes the interceptor-driven removals before the batch deletes that follow.
            ctx.SaveChanges();

            ctx.Filters.BatchDelete(x => x.AccountId == userAccount.AccountId);
            // Connections and ports are selected through their Route and Rtu and deleted before
            // the RTUs they refer to.
            ctx.RtuRouteConnections.BatchDelete(x => x.Route.AccountId == userAccount.AccountId);
            ctx.RtuPorts.BatchDelete(x => x.Rtu.AccountId == userAccount.AccountId);
            ctx.Rtus.BatchDelete(x => x.AccountId == userAccount.AccountId);
            ctx.Otdrs.BatchDelete(x => x.AccountId == userAccount.AccountId);
            ctx.NetRoutes.BatchDelete(x => x.AccountId == userAccount.AccountId);
            ctx.Cables.BatchDelete(x => x.AccountId == userAccount.AccountId);
            ctx.Locations.BatchDelete(x => x.AccountId == userAccount.AccountId);
            ctx.FiberTypes.BatchDelete(x => x.AccountId == userAccount.AccountId);
            ctx.ProtoCables.BatchDelete(x => x.AccountId == userAccount.AccountId);
            ctx.Routes.BatchDelete(x => x.AccountId == userAccount.AccountId);
            ctx.RouteTags.BatchDelete(x => x.AccountId == userAccount.AccountId);
        }
    }
}
