/*
 * Round-trip tests for OxDataContext over a fresh copy of the shipped database, and for the file
 * tree it mirrors to disk. The first test adds an entity of every kind in one context with a
 * single SaveChanges. It reads them back in a new context so that no value comes from the first
 * context's tracked objects. The second test checks several things in order. A saved file's body
 * must appear under DataFolder at its lowercased collection path, and renaming the collection must
 * move the folder and rewrite FilePath. The checker must then report a trace file that exists only
 * on disk while passing over other file kinds. NewFile and NewAccount build the smallest object
 * graph these saves accept.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using Fiberizer.Dal.Context;
using Fiberizer.Dal.Utils;
using FiberizerApi.DAL.Entities.UserNetwork;
using FiberizerApi.DAL.Entities.UserNetwork2;
using FiberizerShared;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using Xunit;
using File = FiberizerWeb.Site.DataAccessLayer.Entities.File;

namespace Fiberizer.Tests.Dal
{
    [Collection(LocalDatabaseCollection.Name)]
    public class OxDataContextTests
    {
        /// <summary>
        /// The user row the shipped database already holds; the shipped-database tests assert its
        /// user name, and line-level lookups here use Single on it.
        /// </summary>
        private static readonly Guid LocalUser = new Guid("11111111-1111-1111-1111-111111111111");

        /// <summary>
        /// A null parent gives a null ParentTagId, which puts the file in the account's root.
        /// AddedDateTime is copied after the body is set, so both dates hold the same value.
        /// </summary>
        private static T NewFile<T>(Account account, string name, Tag parent = null, string body = "body") where T : File, new()
        {
            var file = new T { Id = Guid.NewGuid(), Name = name, Account = account, ParentTagId = parent?.Id, FileBody = new FileBody(), UiParameters = "<parameters />" };
            // The body points back at its file, so both ends of the one-to-one link agree before
            // the save.
            file.FileBody.File = file;
            file.SetUnzippedData(Encoding.UTF8.GetBytes(body));
            file.AddedDateTime = file.LastModified;
            return file;
        }

        /// <summary>
        /// Only the UserAccount link is added to the context; the Account reaches the context
        /// through that link's navigation property when the graph is added.
        /// </summary>
        private static Account NewAccount(OxDataContext ctx)
        {
            var account = new Account { Id = Guid.NewGuid(), Name = "Project", CreationDate = DateTime.UtcNow };
            ctx.UserAccounts.Add(new UserAccount { Id = Guid.NewGuid(), UserId = LocalUser, Account = account, IsDefault = true });
            return account;
        }

        [Fact]
        public void EveryEntityKindIsSavedAndReadBack()
        {
            using (var db = new LocalDatabase())
            {
                // The ids are kept outside the first context so the second context can query by
                // them.
                Guid accountId, routeId;
                using (var ctx = new OxDataContext())
                {
                    var account = NewAccount(ctx);
                    accountId = account.Id;
                    var tag = new Tag { Id = Guid.NewGuid(), Name = "Jobs", Account = account };
                    // The child tag sits under "Jobs", which gives the sor file the two-level path
                    // "jobs/cable 1/trace 1550.sor" checked after the reload.
                    var child = new Tag { Id = Guid.NewGuid(), Name = "Cable 1", Account = account, ParentTag = tag };
                    ctx.Tags.Add(tag);
                    ctx.Tags.Add(child);
                    var protoCable = new ProtoCable { Id = Guid.NewGuid(), IsCable = true, AccountId = account.Id };
                    ctx.ProtoCables.Add(protoCable);
                    var route = new Route { Id = routeId = Guid.NewGuid(), NameA = "A", NameB = "B", AccountId = account.Id };
                    route.Tags = new List<RouteTag> { new RouteTag { Id = Guid.NewGuid(), Name = "Routes", AccountId = account.Id } };
                    ctx.Routes.Add(route);
                    var sor = NewFile<SorFile>(account, "Trace 1550", child);
                    sor.NominalWaveLength = 1550;
                    sor.Route = route;
                    var pdf = NewFile<PdfFile>(account, "Report");
                    var cableInstance = NewFile<CableInstanceFile>(account, "Cable instance");
                    cableInstance.ProtoCable = protoCable;
                    // Ten files of ten different File subclasses. The reload must return exactly
                    // these type names, which shows that each subclass is saved and then
                    // materialized as its own type.
                    var files = new File[]
                    {
                        sor, pdf, cableInstance, NewFile<ExcelFile>(account, "Table"), NewFile<OxSchemeFile>(account, "Scheme"),
                        NewFile<BidirFile>(account, "AB-BA"), NewFile<CompareManyFile>(account, "Compare"),
                        NewFile<FiberscopeFile>(account, "Connector"), NewFile<OpticalTesterFile>(account, "Olts"), NewFile<LinkMapFile>(account, "Map")
                    };
                    foreach (var file in files)
                        ctx.Files.Add(file);
                    // The pdf is the left side and the sor the right side. After the reload, the
                    // relation is reached from the sor through LeftRelations, and its LeftFile
                    // must be the "Report" pdf.
                    ctx.Relations.Add(new Relation { Id = Guid.NewGuid(), Type = (byte)RelationType.PdfContainsSor, LeftFile = pdf, RightFile = sor });
                    var template = new ReportTemplate { Id = Guid.NewGuid(), Name = "My report", Account = account, TemplateType = 1, ReportFiles = new List<File> { pdf } };
                    template.Body = new ReportTemplateBody { Id = template.Id, Template = template, UnzippedData = new byte[] { 1, 2, 3 } };
                    ctx.ReportTemplates.Add(template);
                    // Default templates have no account, so the reload finds this one with Single
                    // over the whole table.
                    var defaultTemplate = new DefaultReportTemplate { Id = new Guid("11111111-1111-1111-1111-000000000001"), Name = "OTDR", TemplateType = 1, Version = "1.0", Locale = "en", ReportFiles = new List<File> { pdf } };
                    defaultTemplate.Body = new DefaultReportTemplateBody { Id = defaultTemplate.Id, Template = defaultTemplate, UnzippedData = new byte[] { 4 } };
                    ctx.DefaultReportTemplates.Add(defaultTemplate);
                    ctx.Filters.Add(new Filter { Id = Guid.NewGuid(), Name = "1550", Body = "<FilterParameters />", Account = account });
                    ctx.Otdrs.Add(new Otdr { Id = Guid.NewGuid(), SupplierName = "VeEX", MainframeId = "FX300", Account = account });
                    var rtu = new Rtu { Id = Guid.NewGuid(), Name = "RTU", Account = account, Ports = new List<RtuPort> { new RtuPort { PortNumber = 1, State = "On" } } };
                    rtu.Connections = new List<RtuRouteConnection> { new RtuRouteConnection { PortNumber = 1, Route = route } };
                    ctx.Rtus.Add(rtu);
                    ctx.Cables.Add(new Cable { Id = Guid.NewGuid(), AccountId = account.Id });
                    ctx.Locations.Add(new Location { Id = Guid.NewGuid(), AccountId = account.Id });
                    ctx.NetRoutes.Add(new NetRoute { Id = Guid.NewGuid(), Name = "Net", RouteData = "[\"c1\"]", AccountId = account.Id });
                    ctx.OdfTypes.Add(new OdfType { Id = Guid.NewGuid(), Name = "ODF 24", PortCount = 24, Connector = "SC/APC" });
                    ctx.FiberTypes.Add(new FiberType { Id = Guid.NewGuid(), Name = "G.652", AccountId = account.Id, FiberParams = new List<FiberParam> { new FiberParam { Id = Guid.NewGuid(), Wavelength = 1550, Attenuation = 0.2 } } });
                    // The setting is tied to the user row already in the database, looked up
                    // rather than created, so no duplicate user is inserted.
                    ctx.UserSettings.Add(new UserSetting { Id = Guid.NewGuid(), User = ctx.Users.Single(x => x.UserId == LocalUser), Data = new UserSettingsData(true) });
                    // The whole graph goes to the database in one SaveChanges, so every foreign
                    // key between the new rows has to resolve within that one save.
                    ctx.SaveChanges();
                }

                // A new context, so every value below is read from the database rather than from
                // objects the first context still tracks.
                using (var ctx = new OxDataContext())
                {
                    Assert.Equal("Project", ctx.UserAccounts.Include(x => x.Account).Single(x => x.UserId == LocalUser).Account.Name);
                    var files = ctx.Files.Where(x => x.AccountId == accountId).ToList();
                    Assert.Equal(new[] { "BidirFile", "CableInstanceFile", "CompareManyFile", "ExcelFile", "FiberscopeFile", "LinkMapFile", "OpticalTesterFile", "OxSchemeFile", "PdfFile", "SorFile" },
                        files.Select(x => x.GetType().Name).OrderBy(x => x));
                    var sor = ctx.Files.OfType<SorFile>().Include(x => x.FileBody).Include(x => x.ParentTag).Include(x => x.LeftRelations.Select(r => r.LeftFile)).Single();
                    // Tag name, computed path, wavelength and route id are checked together. The
                    // name is lowercased so the check holds in whatever case the name comes back.
                    Assert.Equal(("cable 1", "jobs/cable 1/trace 1550.sor", 1550.0, routeId), (sor.ParentTag.Name.ToLower(), sor.FilePath, sor.NominalWaveLength, sor.RouteId.Value));
                    Assert.Equal("body", Encoding.UTF8.GetString(sor.GetUnzippedData()));
                    Assert.Equal("Report", sor.LeftRelations.Single().LeftFile.Name);
                    // LastModified must come back marked as UTC, not as an unspecified kind.
                    Assert.Equal(DateTimeKind.Utc, sor.LastModified.Kind);
                    Assert.Equal(new byte[] { 1, 2, 3 }, ctx.ReportTemplates.Include(x => x.Body).Include(x => x.ReportFiles).Single().Body.UnzippedData);
                    Assert.Equal("Report", ctx.DefaultReportTemplates.Include(x => x.ReportFiles).Single().ReportFiles.Single().Name);
                    Assert.Equal("Routes", ctx.Routes.Include(x => x.Tags).Include(x => x.Connections).Single().Tags.Single().Name);
                    Assert.Equal(routeId, ctx.Rtus.Include(x => x.Ports).Include(x => x.Connections).Single().Connections.Single().RouteId);
                    Assert.Equal(0.2, ctx.FiberTypes.Include(x => x.FiberParams).Single().FiberParams.Single().Attenuation);
                    Assert.True(ctx.Files.OfType<CableInstanceFile>().Include(x => x.ProtoCable).Single().ProtoCable.IsCable);
                    Assert.Equal(24, ctx.OdfTypes.Single().PortCount);
                    // ToList runs the query first, so BeforeRead is called in memory on each
                    // loaded row. It turns RouteData ["c1"] into a single cable "c1".
                    Assert.Equal(new[] { "c1" }, ctx.NetRoutes.ToList().Select(x => { x.BeforeRead(); return x.Cables.Single(); }));
                    // Each count is one, so the shipped database holds no rows of these kinds and
                    // only the test's own rows are found.
                    Assert.Equal((1, 1, 1, 1, 1), (ctx.Filters.Count(), ctx.Otdrs.Count(), ctx.Cables.Count(), ctx.Locations.Count(), ctx.RtuPorts.Count()));
                    Assert.Equal(UserSettingsData.DefaultPageSize, ctx.UserSettings.Single().PageSize);
                    // This standard fiber comes from the shipped data, not from the test; Find
                    // looks it up by its key.
                    Assert.Equal("Corning® SMF-28e+", ctx.StandardFibers.Find("Corning® SMF-28e+").Type);
                }
            }
        }

        [Fact]
        public void DiskMirrorFollowsCollectionsAndFilesAndTheCheckerFindsWhatOnlyTheDiskHas()
        {
            using (var db = new LocalDatabase())
            {
                Guid tagId;
                using (var ctx = new OxDataContext())
                {
                    var account = NewAccount(ctx);
                    var tag = new Tag { Id = tagId = Guid.NewGuid(), Name = "Samples", Account = account };
                    ctx.Tags.Add(tag);
                    ctx.Files.Add(NewFile<SorFile>(account, "Trace", tag, "trace"));
                    ctx.SaveChanges();
                }
                // The body written by SaveChanges is on disk at the lowercased tag name and file
                // name plus the .sor extension.
                Assert.Equal("trace", System.IO.File.ReadAllText(Path.Combine(db.DataFolder, "samples", "trace.sor")));

                using (var ctx = new OxDataContext())
                {
                    ctx.Tags.Find(tagId).Name = "Renamed";
                    ctx.SaveChanges();
                }
                // After the rename, the old folder must be gone rather than left beside the new
                // one.
                Assert.False(Directory.Exists(Path.Combine(db.DataFolder, "samples")));
                using (var ctx = new OxDataContext())
                {
                    var file = ctx.Files.Include(x => x.FileBody).Single();
                    // Path.Combine gives the platform separator, which FilePath must use too; the
                    // body must still be readable after the move.
                    Assert.Equal(Path.Combine("renamed", "trace.sor"), file.FilePath);
                    Assert.Equal("trace", Encoding.UTF8.GetString(file.GetUnzippedData()));
                }

                // Before anything is changed by hand, the disk and the database must agree.
                Assert.True(new OxFileSyncronizationChecker(db.DataFolder).SynchAll().IsSynchronized);
                System.IO.File.WriteAllText(Path.Combine(db.DataFolder, "renamed", "copied.sor"), "copied");
                System.IO.File.WriteAllText(Path.Combine(db.DataFolder, "renamed", "notes.txt"), "not a trace");
                var checker = new OxFileSyncronizationChecker(db.DataFolder).SynchAll();
                // Only the hand-copied trace is reported as present only on disk; the .txt file is
                // not listed.
                Assert.Equal(new[] { Path.Combine("renamed", "copied.sor") }, checker.FilesDiff.OnlyFilesystem);
                // The "renamed" folder already matches a tag, so no collection differs.
                Assert.True(checker.TagsDiff.IsEmpty);
            }
        }
    }
}
