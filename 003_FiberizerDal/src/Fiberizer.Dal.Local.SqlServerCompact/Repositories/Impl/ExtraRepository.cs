/*
 * Adds sample seeding to project lookup: the projects repository returns the user's projects and
 * whether it created a default one, and only in that case the operation repository writes samples
 * into the default project. Both public methods share this path, and the second narrows the result
 * to the default project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FiberizerWeb.Site.DataAccessLayer.Entities;

namespace Fiberizer.Dal
{
    public class ExtraRepository : IExtraRepository
    {
        private readonly IProjectsRepository _projectsRepository;
        private readonly IOperationRepository _operationRepository;

        public ExtraRepository(IProjectsRepository projectsRepository, IOperationRepository operationRepository)
        {
            _projectsRepository = projectsRepository;
            _operationRepository = operationRepository;
        }

        public List<UserAccount> GetUserProjectsCreateDefaultWithSamplesIfNeeded(Guid userId)
        {
            var t = _projectsRepository.GetUserProjectsCreateDefaultIfNeeded(userId);
            var createdSamples = t.Item1;
            var userProjects = t.Item2;

            if (createdSamples)
            {
                // Single throws unless exactly one returned project is flagged default; sample
                // files are located from the application base directory.
                var defaultProj = Fiberizer.Dal.Models.CurrentProject.FromUserAccount(userProjects.Single(x => x.IsDefault));
                var currentAssemblyDirPath = AppDomain.CurrentDomain.BaseDirectory;
                _operationRepository.CreateSamples(defaultProj, currentAssemblyDirPath);
            }

            return userProjects;
        }

        public UserAccount GetDefaultProjectCreateWithSamplesIfNeeded(Guid userId)
        {
            // Single throws unless exactly one project is flagged default.
            return GetUserProjectsCreateDefaultWithSamplesIfNeeded(userId).Single(x => x.IsDefault);
        }
    }
}
