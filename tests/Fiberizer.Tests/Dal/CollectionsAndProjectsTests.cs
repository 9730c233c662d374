using System;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using Fiberizer.Dal;
using Fiberizer.Dal.Models;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using Xunit;

namespace Fiberizer.Tests.Dal
{
    [Collection(LocalDatabaseCollection.Name)]
    public class CollectionsAndProjectsTests
    {
        public static readonly Guid LocalUser = new Guid("11111111-1111-1111-1111-111111111111");

        /// <summary>The default project of the local user, made on first use (LocalDataStore's project).</summary>
        public static CurrentProject DefaultProject()
        {
            return CurrentProject.FromUserAccount(new ProjectsRepository().GetUserProjectsCreateDefaultIfNeeded(LocalUser).Item2.Single(x => x.IsDefault));
        }

        [Fact]
        public void DefaultProjectIsMadeOnceAndCanBeRenamed()
        {
            using (new LocalDatabase())
            {
                var projects = new ProjectsRepository();
                var first = projects.GetUserProjectsCreateDefaultIfNeeded(LocalUser);
                var second = projects.GetUserProjectsCreateDefaultIfNeeded(LocalUser);

                Assert.True(first.Item1);
                Assert.False(second.Item1);
                var project = second.Item2.Single();
                Assert.Equal((true, ApiUserRole.Super), (project.IsDefault, project.RoleType.ToUserRole()));
                Assert.Equal("Site 1", projects.PatchUserProject(LocalUser, project.AccountId, new PatchUserProject { IncludeName = true, Name = "Site 1" }).Account.Name);
                Assert.Equal("Site 1", projects.GetUserProject(LocalUser, project.AccountId).Account.Name);
                Assert.Throws<NotFoundIdException>(() => projects.GetUserProject(LocalUser, Guid.NewGuid()));
            }
        }

        [Fact]
        public void CollectionsAreMirroredOnDiskWhenMadeRenamedMovedAndRemoved()
        {
            using (var db = new LocalDatabase())
            {
                var acc = DefaultProject();
                ICollectionsRepository collections = new CollectionRepository();
                var jobs = collections.CreateCollection(acc, "Jobs", null);
                var cable = collections.CreateCollectionByPath(acc, "Cable 7/Fibre 1", jobs.Id);
                var other = collections.CreateCollection(acc, "Other", null);
                Assert.True(Directory.Exists(Path.Combine(db.DataFolder, "jobs", "cable 7", "fibre 1")));
                Assert.Equal(new[] { "Jobs", "Other" }, collections.GetCollections(acc, null).Select(x => x.Name));
                Assert.Equal("Cable 7", collections.GetCollections(acc, jobs.Id).Single().Name);

                collections.PatchCollection(acc, jobs.Id, new PatchCollection("Job 2"));
                Assert.True(Directory.Exists(Path.Combine(db.DataFolder, "job 2", "cable 7", "fibre 1")));
                Assert.Equal(Path.Combine("job 2", "cable 7", "fibre 1"), collections.GetCollection(acc, cable.Id).TagPath);

                collections.PatchCollection(acc, jobs.Id, new PatchCollection(other.Id));
                Assert.True(Directory.Exists(Path.Combine(db.DataFolder, "other", "job 2", "cable 7")));
                Assert.Equal(jobs.Id, collections.TryGetCollectionByName(acc, "JOB 2", other.Id).Id);

                collections.RemoveCollection(acc, other.Id);
                Assert.False(Directory.Exists(Path.Combine(db.DataFolder, "other")));
                Assert.Empty(collections.GetAllCollectionsWithChildTags(acc));
            }
        }

        [Fact]
        public void CollectionNameMustBeFreeAndIdsMustExist()
        {
            using (new LocalDatabase())
            {
                var acc = DefaultProject();
                ICollectionsRepository collections = new CollectionRepository();
                collections.CreateCollection(acc, "Jobs", null);

                Assert.Throws<DbUpdateException>(() => collections.CreateCollection(acc, "JOBS", null));
                Assert.Throws<NotFoundIdException>(() => collections.CreateCollection(acc, "Cable", Guid.NewGuid()));
                Assert.Throws<NotFoundIdException>(() => collections.RemoveCollection(acc, Guid.NewGuid()));
                Assert.Throws<NotFoundIdException>(() => collections.PatchCollection(acc, Guid.NewGuid(), new PatchCollection("x")));
            }
        }

        [Fact]
        public void UserSettingsAreMadeOnFirstReadAndKeepWhatIsWritten()
        {
            using (new LocalDatabase())
            {
                // LocalDataStore.GetUserSettings and SaveUserSettings
                UserSettingsData data;
                using (var ctx = new OxDataContext())
                    data = ctx.GetOrCreateUserSettings(LocalUser).Data;
                Assert.Equal(UserSettingsData.DefaultPageSize, data.PageSize);
                data.PageSize = 100;
                data.PassFailOtdrThresholds[1550] = new PassFailOtdrThresholds { SpliceLoss = 0.1 };
                using (var ctx = new OxDataContext())
                {
                    ctx.GetOrCreateUserSettings(LocalUser).Data = data;
                    ctx.SaveChanges();
                }

                using (var ctx = new OxDataContext())
                {
                    var settings = ctx.GetOrCreateUserSettings(LocalUser);
                    Assert.Equal((100, 0.1), (settings.PageSize, settings.Data.PassFailOtdrThresholds[1550].SpliceLoss));
                    Assert.Single(ctx.UserSettings);
                }
            }
        }
    }
}
