/*
 * Declares per-user project lookup, creation and patching, keyed by user id.
 */
using System;
using System.Collections.Generic;
using Fiberizer.Dal.Models;
using FiberizerWeb.Site.DataAccessLayer.Entities;

namespace Fiberizer.Dal
{
    public interface IProjectsRepository
    {
        List<UserAccount> GetUserProjects(Guid userId);
        /// <summary>
        /// The bool in the tuple comes paired with the resulting project list.
        /// </summary>
        Tuple<bool, List<UserAccount>> GetUserProjectsCreateDefaultIfNeeded(Guid userId);
        UserAccount GetUserProject(Guid userId, Guid projectId);
        UserAccount CreateProject(Guid userId, string name);
        UserAccount PatchUserProject(Guid userId, Guid projectId,
            PatchUserProject patch);
    }
}
