/*
 * Tests of the local database's projects, collections, user settings, filters, OTDRs and RTUs,
 * each run inside a using block of LocalDatabase and in the LocalDatabaseCollection, so they run
 * one after another with the other tests of that collection. DefaultProject gives the local user's
 * default project, making it on first use. The tests pass that project as the account to the
 * repositories, or its AccountId to LocalDataStore.SetProjectId. The filter test replaces
 * IoC.GetInstance and puts the earlier one back in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Fiberizer.Dal;
using Fiberizer.Dal.Models;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerShared.Filter;
using FiberizerWeb;
using FiberizerWeb.Models;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using FiberizerWeb.ViewModels.Filter;
using FiberizerWeb.ViewModels.Filter.Items;
using FiberizerWeb.ViewModels.MoveDialog;
using Xunit;
using Wcf = FiberizerWeb.FiberizerWebDataOperationsService;

namespace Fiberizer.Tests.Dal
{
    [Collection(LocalDatabaseCollection.Name)]
    public class CollectionsAndProjectsTests
    {
        /// <summary>
        /// A fixed user id, so every call of DefaultProject and every test here reach the same
        /// user's projects.
        /// </summary>
        public static readonly Guid LocalUser = new Guid("11111111-1111-1111-1111-111111111111");

        /// <summary>The default project of the local user, made on first use (LocalDataStore's project).</summary>
        public static CurrentProject DefaultProject()
        {
            // Item2 is the user's projects; Single with IsDefault throws if there is no default
            // project or more than one.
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

                // Item1 tells whether the call made the default project: true on the first call,
                // false on the second, which finds it.
                Assert.True(first.Item1);
                Assert.False(second.Item1);
                // Single proves the second call added no second project.
                var project = second.Item2.Single();
                Assert.Equal((true, ApiUserRole.Super), (project.IsDefault, project.RoleType.ToUserRole()));
                Assert.Equal("Site 1", projects.PatchUserProject(LocalUser, project.AccountId, new PatchUserProject { IncludeName = true, Name = "Site 1" }).Account.Name);
                Assert.Equal("Site 1", projects.GetUserProject(LocalUser, project.AccountId).Account.Name);
                // An unknown project id throws rather than giving null.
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
                // CreateCollectionByPath splits at the slash, so "Cable 7/Fibre 1" makes two
                // nested collections under Jobs; the folders are the names lower-cased.
                Assert.True(Directory.Exists(Path.Combine(db.DataFolder, "jobs", "cable 7", "fibre 1")));
                Assert.Equal(new[] { "Jobs", "Other" }, collections.GetCollections(acc, null).Select(x => x.Name));
                // Only the direct children of the given parent are listed, so Fibre 1 is not among
                // them.
                Assert.Equal("Cable 7", collections.GetCollections(acc, jobs.Id).Single().Name);

                // A rename renames the folder, and the TagPath of every collection under it
                // follows, as Fibre 1's does here.
                collections.PatchCollection(acc, jobs.Id, new PatchCollection("Job 2"));
                Assert.True(Directory.Exists(Path.Combine(db.DataFolder, "job 2", "cable 7", "fibre 1")));
                Assert.Equal(Path.Combine("job 2", "cable 7", "fibre 1"), collections.GetCollection(acc, cable.Id).TagPath);

                // Given an id instead of a name, PatchCollection moves Job 2 and its subtree under
                // Other.
                collections.PatchCollection(acc, jobs.Id, new PatchCollection(other.Id));
                Assert.True(Directory.Exists(Path.Combine(db.DataFolder, "other", "job 2", "cable 7")));
                // The lookup by name ignores case, and it looks only among the children of the
                // given parent.
                Assert.Equal(jobs.Id, collections.TryGetCollectionByName(acc, "JOB 2", other.Id).Id);

                // Removing a parent removes its folder and all the collections under it, so none
                // are left.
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

                // Names that differ only in case clash at the database, which refuses the second
                // row on save.
                Assert.Throws<DbUpdateException>(() => collections.CreateCollection(acc, "JOBS", null));
                // A parent id that is not there is refused before anything is made.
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
                // The first read makes the user's settings row with the default values.
                using (var ctx = new OxDataContext())
                    data = ctx.GetOrCreateUserSettings(LocalUser).Data;
                Assert.Equal(UserSettingsData.DefaultPageSize, data.PageSize);
                data.PageSize = 100;
                data.PassFailOtdrThresholds[1550] = new PassFailOtdrThresholds { SpliceLoss = 0.1 };
                // The settings are written back through a fresh context, so the next read comes
                // from the database and not from a cached entity.
                using (var ctx = new OxDataContext())
                {
                    ctx.GetOrCreateUserSettings(LocalUser).Data = data;
                    ctx.SaveChanges();
                }

                using (var ctx = new OxDataContext())
                {
                    var settings = ctx.GetOrCreateUserSettings(LocalUser);
                    Assert.Equal((100, 0.1), (settings.PageSize, settings.Data.PassFailOtdrThresholds[1550].SpliceLoss));
                    // A second GetOrCreate finds the row and adds no second one.
                    Assert.Single(ctx.UserSettings);
                }
            }
        }

        [Fact]
        public async Task A_saved_filter_is_listed_opened_in_the_filter_editor_and_saved_again()
        {
            var ioc = IoC.GetInstance;
            IoC.GetInstance = (type, key) => null; // no shell, window manager nor tree: the editor's panels only keep them
            try
            {
                using (new LocalDatabase())
                {
                    // The services a LocalDataStore is given are not used by its filter calls.
                    var store = new LocalDataStore(null, null, null, null, null, null);
                    await store.SetProjectId(DefaultProject().AccountId);
                    await store.AddFilter("Spans", new FilterParameters { FileNameParts = { "span" }, NominalWaveLengths = { 1550 } });

                    // the tree's filters (CollectionsPanelViewModel.LoadProject), one opened in the editor (FilterPanelViewModel)
                    var filter = ModelProvider.LoadFilters(await store.GetFilters()).Single();
                    var editor = new FilterParametersPanelViewModel { TagsPanel = new TagsViewModel(new CheckableTagViewModel()) };
                    // Setting FilterParameters fills the editor's panels, one item for each
                    // file-name part and each wavelength.
                    editor.FilterParameters = filter.Parameters;
                    Assert.Equal(("Spans", 1, 1), (filter.Name, editor.FileNamePartsPanel.Items.Count, editor.NominalWaveLengthPanel.Items.Count));

                    editor.FileNamePartsPanel.AddItem(new StringItemViewModel { Text = "fibre" });
                    // Reading FilterParameters builds them back from the panels, so the added
                    // "fibre" goes into the saved filter.
                    filter.Parameters = editor.FilterParameters;
                    await store.SaveFilter(filter);
                    // The saved filter comes back as its stored Body, turned into FilterParameters
                    // again.
                    var saved = (await store.GetFilters()).Single().Body.ToFilterParameters();
                    Assert.Equal(new[] { "span", "fibre" }, saved.FileNameParts);
                    Assert.Equal(new[] { 1550.0 }, saved.NominalWaveLengths);

                    editor.FilterParameters = new FilterParameters(); // a new filter
                    // Setting new parameters clears the items of the earlier filter.
                    Assert.Empty(editor.FileNamePartsPanel.Items);

                    // removed only through its own project
                    await store.SetProjectId(Guid.NewGuid());
                    // With another project id set, the filter is not found and stays in place.
                    await Assert.ThrowsAsync<NotFoundIdException>(() => store.RemoveFilter(filter.Id));
                    await store.SetProjectId(DefaultProject().AccountId);
                    Assert.Single(await store.GetFilters());
                    await store.RemoveFilter(filter.Id);
                    Assert.Empty(await store.GetFilters());
                }
            }
            finally
            {
                // The container is shared by the whole run, so the earlier one must be put back
                // even when an assert fails.
                IoC.GetInstance = ioc;
            }
        }

        [Fact]
        public async Task An_edited_otdr_and_rtu_are_stored()
        {
            using (new LocalDatabase())
            {
                var store = new LocalDataStore(null, null, null, null, null, null);
                await store.SetProjectId(DefaultProject().AccountId);
                var otdr = await store.AddOtdr(new ApiOtdr { SupplierName = "A" });
                var rtu = await store.AddRtu(new ApiRtu { Name = "RTU" });

                // The updates take the WCF models and keep the ids that AddOtdr and AddRtu
                // returned.
                await store.UpdateOtdr(new Wcf.Otdr { Id = otdr.Id, SupplierName = "B", CheckPeriodInMonths = 6 });
                // The port is stored as an RtuPorts row, found below by RtuId and PortNumber.
                await store.UpdateRtu(new Wcf.Rtu { Id = rtu.Id, Name = "RTU 2", Ports = new List<Wcf.RtuPort> { new Wcf.RtuPort { RtuId = rtu.Id, PortNumber = 1, Period = 60 } } });

                // A fresh context reads what the store saved, not what it holds in memory.
                using (var ctx = new OxDataContext())
                {
                    Assert.Equal(("B", 6), (ctx.Otdrs.Find(otdr.Id).SupplierName, (int)ctx.Otdrs.Find(otdr.Id).CheckPeriodInMonths));
                    Assert.Equal(("RTU 2", 60), (ctx.Rtus.Find(rtu.Id).Name, ctx.RtuPorts.Single(x => x.RtuId == rtu.Id && x.PortNumber == 1).Period));
                }
            }
        }
    }
}
