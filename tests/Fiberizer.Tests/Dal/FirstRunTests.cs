/*
 * Tests first-run setup and default-project creation against a throwaway LocalDatabase folder. The
 * first test starts with no ox.sdf and a stale version marker, then runs CheckDatabaseAndReports.
 * It expects the database to be in place, only the new marker left, one project for the local
 * user, and a disk mirror that matches the database. The second test expects the default project
 * to be made once with its samples: two collections, one OTDR, three fiber types and the samples
 * flag.
 */
using System;
using System.IO;
using System.Linq;
using Fiberizer.Dal;
using Fiberizer.Dal.Context;
using Fiberizer.Dal.Models;
using FiberizerWeb.Infrastructure.FirstRun;
using FiberizerWeb.Site.DataAccessLayer.Context;
using NativeFeatures;
using Xunit;

namespace Fiberizer.Tests.Dal
{
    [Collection(LocalDatabaseCollection.Name)]
    public class FirstRunTests
    {
        [Fact]
        public void FirstRunCopiesTheShippedDatabaseIntoAnEmptyFolderAndMarksItsVersion()
        {
            // withDatabase: false leaves only the empty MyCollections folder, so the database has
            // to come from the step itself.
            using (var db = new LocalDatabase(withDatabase: false))
            {
                var oxSdf = Path.Combine(db.Folder, "ox.sdf");
                var version = Path.Combine(db.Folder, "2.0.0.0.version");
                // A marker of an older version, so the test can check that Run leaves only the
                // current marker behind.
                File.WriteAllText(Path.Combine(db.Folder, "1.0.0.0.version"), "");
                var step = new CheckDatabaseAndReports(oxSdf, version, db.Folder, AppDomain.CurrentDomain.BaseDirectory);

                // With the database and the current marker missing, the step must not be skipped;
                // after Run it must be, so a later start does nothing.
                Assert.False(step.ShouldSkip());
                step.Run();

                Assert.True(step.ShouldSkip());
                Assert.Equal(new[] { version }, Directory.GetFiles(db.Folder, "*.version"));
                // Item2 holds the user's projects; Single requires that exactly one was made, and
                // it must belong to the local user.
                Assert.Equal(CollectionsAndProjectsTests.LocalUser, new ProjectsRepository().GetUserProjectsCreateDefaultIfNeeded(CollectionsAndProjectsTests.LocalUser).Item2.Single().UserId);
                Assert.True(new OxFileSyncronizationChecker(db.DataFolder).SynchAll().IsSynchronized);
            }
        }

        [Fact]
        public void DefaultProjectIsMadeOnceWithItsSamplesEvenWithoutSampleFiles()
        {
            using (new LocalDatabase())
            {
                var extra = new ExtraRepository(new ProjectsRepository(), new OperationRepository(new NativeFeaturesWrapper()));

                var project = extra.GetUserProjectsCreateDefaultWithSamplesIfNeeded(CollectionsAndProjectsTests.LocalUser).Single();
                // A second request must return the same account rather than make another default
                // project.
                Assert.Equal(project.AccountId, extra.GetDefaultProjectCreateWithSamplesIfNeeded(CollectionsAndProjectsTests.LocalUser).AccountId);

                var acc = CurrentProject.FromUserAccount(project);
                Assert.Equal(new[] { "Jobs", "Samples" }, new CollectionRepository().GetCollections(acc, null).Select(x => x.Name));
                Assert.Equal("VeEX", new OtdrRepository().GetOtdrs(acc).Single().SupplierName);
                using (var ctx = new OxDataContext())
                {
                    Assert.Equal(3, ctx.FiberTypes.Count(x => x.AccountId == acc.AccountId));
                    Assert.True(ctx.GetOrCreateUserSettings(acc.UserId).Data.SamplesWasCreated);
                }
            }
        }
    }
}
