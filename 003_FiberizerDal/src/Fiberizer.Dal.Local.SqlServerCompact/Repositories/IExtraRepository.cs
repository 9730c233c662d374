/*
 * Declares two per-user queries that return UserAccount projects: the full list and the default
 * project.
 */
using FiberizerWeb.Site.DataAccessLayer.Entities;
using System;
using System.Collections.Generic;

namespace Fiberizer.Dal
{
    public interface IExtraRepository
    {
        List<UserAccount> GetUserProjectsCreateDefaultWithSamplesIfNeeded(Guid userId);
        UserAccount GetDefaultProjectCreateWithSamplesIfNeeded(Guid userId);
    }
}
