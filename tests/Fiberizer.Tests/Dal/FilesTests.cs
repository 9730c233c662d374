/*
 * Exercises the file repository on a local database, checking both its records and the files it
 * writes under the data folder. Shared helpers build the simulated SOR bytes once, zip upload
 * bodies as the repository expects, and construct a FilesRepository over a given collection
 * repository. Tests cover mixed-type uploads with paging, sorting, filtering and counts; PDFs with
 * an embedded SOR and bidirectional pairs; renaming, rewriting, moving and removing; drag-and-drop
 * uploads via reflection; and CSV export. Some steps go through NotInTheRepository helpers rather
 * than the repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Fiberizer.Common;
using Fiberizer.Common.Fiberscope;
using Fiberizer.Dal;
using Fiberizer.Dal.Models;
using Fiberizer.Dal.Utils;
using FiberizerApi.DAL.Models.FileType;
using FiberizerShared;
using FiberizerWeb;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using NativeFeatures;
using Xunit;
using File = FiberizerWeb.Site.DataAccessLayer.Entities.File;

namespace Fiberizer.Tests.Dal
{
    /// <summary>
    /// Shares the xUnit collection of the other local-database tests, so they run one after
    /// another, not in parallel.
    /// </summary>
    [Collection(LocalDatabaseCollection.Name)]
    public class FilesTests
    {
        /// <summary>
        /// Built once and compared byte for byte with what lands on disk and in exported zips.
        /// </summary>
        private static readonly byte[] Sor = SimulatedSor.ToBytes(SimulatedSor.Blocks());

        /// <summary>
        /// The repository receives zipped bodies; name and extension pass through unchanged, so the
        /// tests can vary case and the leading dot.
        /// </summary>
        private static UploadFileModel Upload(string name, string extension, byte[] data) =>
            new UploadFileModel { Name = name, Extension = extension, ZippedData = ZipUtility.Zip(data) };

        private static IFilesRepository Files(ICollectionsRepository collections) =>
            new FilesRepository(new NativeFeaturesWrapper(), collections, new DapperContext(), new WpfApplicationLogger());

        /// <summary>
        /// FullName joins name and extension, as in "Trace 2.sor".
        /// </summary>
        private static List<string> Names(IEnumerable<File> files) => files.Select(x => x.FullName()).ToList();

        [Fact]
        public async Task EveryKindOfFileIsUploadedIntoItsCollectionFolderAndListedByPagesTypesAndOrder()
        {
            using (var db = new LocalDatabase())
            {
                var acc = CollectionsAndProjectsTests.DefaultProject();
                ICollectionsRepository collections = new CollectionRepository();
                var files = Files(collections);
                var route = collections.CreateCollection(acc, "Route 1", null);

                // Nine uploads: only "Notes.txt" is rejected and comes back in Item1, so 8 files
                // remain; ".JPEG" is stored as .jpg, and extension "sor" without a dot is
                // accepted.
                var result = files.UploadFiles(acc, route.Id, new List<UploadFileModel>
                {
                    Upload("Trace 10", ".sor", Sor), Upload("Trace 2", ".sor", Sor), Upload("trace 1.sor", "sor", Sor),
                    Upload("Scheme", ".oxscheme", Encoding.UTF8.GetBytes("<Scheme />")), Upload("Map", ".lmap", Encoding.UTF8.GetBytes("{}")),
                    Upload("Olts", ".oxlts", Encoding.UTF8.GetBytes("{}")), Upload("Connector", ".JPEG", FiberscopeJpeg()),
                    Upload("Table", ".xlsx", new byte[] { 1 }), Upload("Notes", ".txt", new byte[] { 1 })
                });

                Assert.Equal(("Notes", FiberizerLocError.CannotUploadFileWithUnknownFormat), (result.Item1.Single().Name, result.Item1.Single().Error.Value));
                // On disk, folder and file names are lower-cased: "Route 1" becomes "route 1",
                // "Trace 2" becomes "trace 2.sor".
                Assert.Equal(Sor, System.IO.File.ReadAllBytes(Path.Combine(db.DataFolder, "route 1", "trace 2.sor")));
                Assert.True(System.IO.File.Exists(Path.Combine(db.DataFolder, "route 1", "connector.jpg")));
                Assert.Equal(8, files.GetCollectionFilesCount(acc, route.Id));
                // The root count is 0 because every upload went into the route collection.
                Assert.Equal(0, files.GetRootFilesCount(acc));

                var byName = new FileQuerySettings(null, "Name");
                // Name order is case-insensitive and numeric-aware: Connector, Map, Olts, Scheme,
                // Table, trace 1, Trace 2, Trace 10; page 3 of 3 holds the last two, and the
                // position asserted next is zero-based (Trace 10 is 7).
                Assert.Equal(new[] { "Trace 2.sor", "Trace 10.sor" }, Names(await files.GetCollectionFiles(acc, route.Id, null, new GetFilesInfo(3, 3), byName)));
                Assert.Equal(7, NotInTheRepository.GetFilePositionInTag(acc, route.Id, result.Item2.Single(x => x.Name == "Trace 10").Id, byName));
                var sors = new FileQuerySettings(new FileTypeFilter(FileType.Sor), "Name DESC");
                // The Sor filter keeps the three traces, and "Name DESC" reverses them with the
                // same numeric-aware comparison.
                Assert.Equal(new[] { "Trace 10.sor", "Trace 2.sor", "trace 1.sor" }, Names(await files.GetCollectionFiles(acc, route.Id, null, new GetFilesInfo(1, 10), sors)));
                Assert.Equal(3, files.GetCollectionFilesCount(acc, route.Id, sors));
                // Ordered by type first, then name; the first page of three gives the xlsx, jpg
                // and lmap files.
                var byType = Names(await files.GetAllFiles(acc, null, new GetFilesInfo(1, 3), new FileQuerySettings(null, "Type,Name")));
                Assert.Equal(new[] { "Table.xlsx", "Connector.jpg", "Map.lmap" }, byType);
                // The first of the descending SOR list, typed as SorFile, with its nominal
                // wavelength read from the simulated trace.
                var sor = (await files.GetCollectionFiles(acc, route.Id, null, new GetFilesInfo(1, 1), sors)).OfType<SorFile>().Single();
                Assert.Equal(1550, sor.NominalWaveLength);

                // export of selected files: a zip of their bodies
                using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(new MemoryStream(NotInTheRepository.GetZipStream(acc, new List<Guid> { sor.Id }))))
                using (var entry = new MemoryStream())
                {
                    // Each entry is named by the file's FullName and holds the unzipped body.
                    zip.GetInputStream(zip.GetEntry(sor.FullName())).CopyTo(entry);
                    Assert.Equal(Sor, entry.ToArray());
                }
            }
        }

        [Fact]
        public async Task PdfGivesItsEmbeddedSorAndBidirTracesGoIntoTheirEndAndWavelengthCollections()
        {
            using (new LocalDatabase())
            {
                var acc = CollectionsAndProjectsTests.DefaultProject();
                ICollectionsRepository collections = new CollectionRepository();
                var files = Files(collections);

                // The SOR attached to the PDF is extracted as its own root file and linked to the
                // PDF by a PdfContainsSor relation.
                var pdf = files.UploadFile(acc, Upload("Report", ".pdf", TestFiles.PdfWithAttachment("Embedded.sor", Sor)), new UploadFileSettings());
                var withRelations = files.GetFile(acc, pdf.Id, includeRelations: true);
                Assert.Equal(("Embedded", RelationType.PdfContainsSor), (withRelations.RightRelations.Single().RightFile.Name, (RelationType)withRelations.RightRelations.Single().Type));
                Assert.Equal(new[] { "Embedded.sor", "Report.pdf" }, Names(await files.GetRootFiles(acc, null, new GetFilesInfo(1, 10))));

                // A bidirectional upload returns an item named after the wavelength and creates
                // the AB and BA collections at the root.
                var ab = files.UploadBidirFile(acc, null, new UploadBidirFileModel { AB = Upload("A", ".sor", Sor), BA = Upload("B", ".sor", Sor) });
                Assert.Equal("1550nm", ab.Name);
                Assert.Equal(new[] { "AB", "BA" }, collections.GetCollections(acc, null).Select(x => x.Name));
                using (var ctx = new OxDataContext())
                {
                    // The relation is read straight from the context; its Type is stored as a
                    // byte, with A on the left and B on the right.
                    var pair = ctx.Relations.Single(x => x.Type == (byte)RelationType.Bidir);
                    Assert.Equal(("A", "B"), (ctx.Files.Find(pair.LeftFileId).Name, ctx.Files.Find(pair.RightFileId).Name));
                }
            }
        }

        [Fact]
        public void FilesAreRenamedMovedRewrittenAndRemovedOnDiskToo()
        {
            using (var db = new LocalDatabase())
            {
                var acc = CollectionsAndProjectsTests.DefaultProject();
                ICollectionsRepository collections = new CollectionRepository();
                var files = Files(collections);
                var route = collections.CreateCollection(acc, "Route", null);
                var file = files.UploadFile(acc, Upload("Trace", ".sor", Sor), new UploadFileSettings { CollectionId = route.Id });

                // Names clash regardless of case: "TRACE" conflicts with "Trace" in the same
                // collection unless Rename mode is chosen, which appends " (1)".
                Assert.Throws<ConflictException>(() => files.UploadFile(acc, Upload("TRACE", ".sor", Sor), new UploadFileSettings { CollectionId = route.Id }));
                Assert.Equal("Trace (1)", files.UploadFile(acc, Upload("Trace", ".sor", Sor), new UploadFileSettings { CollectionId = route.Id, Mode = UploadFileMode.Rename }).Name);

                // After the patch the body sits at the data folder root as renamed.sor and is gone
                // from route/trace.sor.
                files.PatchFile(acc, file.Id, new PatchFile("Renamed", null));
                Assert.True(System.IO.File.Exists(Path.Combine(db.DataFolder, "renamed.sor")));
                Assert.False(System.IO.File.Exists(Path.Combine(db.DataFolder, "route", "trace.sor")));

                // The new body is passed zipped; the disk copy holds the unzipped bytes, while
                // GetFile returns zipped data that GetUnzippedData expands.
                files.UpdateFileBody(acc, file.Id, ZipUtility.Zip(new byte[] { 7 }));
                Assert.Equal(new byte[] { 7 }, System.IO.File.ReadAllBytes(Path.Combine(db.DataFolder, "renamed.sor")));
                Assert.Equal(new byte[] { 7 }, files.GetFile(acc, file.Id, includeFileBody: true).GetUnzippedData());

                // Moving back into the route carries the disk file along and deletes it from the
                // root.
                NotInTheRepository.MoveFiles(acc, new List<Guid> { file.Id }, route.Id);
                Assert.Equal(new byte[] { 7 }, System.IO.File.ReadAllBytes(Path.Combine(db.DataFolder, "route", "renamed.sor")));
                Assert.False(System.IO.File.Exists(Path.Combine(db.DataFolder, "renamed.sor")));

                // Removal deletes the disk file too; a second removal of the same id throws
                // NotFoundIdException rather than being ignored.
                files.RemoveFiles(acc, new List<Guid> { file.Id });
                Assert.False(System.IO.File.Exists(Path.Combine(db.DataFolder, "route", "renamed.sor")));
                Assert.Throws<NotFoundIdException>(() => files.GetFile(acc, file.Id));
                Assert.Throws<NotFoundIdException>(() => files.RemoveFiles(acc, new List<Guid> { file.Id }));
            }
        }

        [Fact]
        public async Task Jpeg_and_oxscout_files_dropped_twice_are_stored_as_jpg_and_link_map_under_new_names()
        {
            using (var db = new LocalDatabase())
            {
                var acc = CollectionsAndProjectsTests.DefaultProject();
                var collections = new CollectionRepository();
                var native = new NativeFeaturesWrapper();
                // Parts the upload path does not touch are passed as null; SetProjectId gets the
                // default project's account id.
                var local = new LocalDataStore(native, null, Files(collections), null, new OperationRepository(native), collections);
                await local.SetProjectId(acc.AccountId);
                // The dropped files live in db.Folder, outside the data folder, as files dragged
                // in from elsewhere would.
                System.IO.File.WriteAllBytes(Path.Combine(db.Folder, "Connector.jpeg"), FiberscopeJpeg());
                System.IO.File.WriteAllText(Path.Combine(db.Folder, "Map.oxscout"), "{}");
                var dropped = new[] { "Connector.jpeg", "Map.oxscout" }.Select(x => new ZetaLongPaths.ZlpFileInfo(Path.Combine(db.Folder, x))).ToArray();

                // DragAndDropCopy.Run's upload of the files dropped on the root, less its busy indicator and the files panel's refresh
                var dragAndDrop = new DragAndDropCopy(new DataStore(null, local), null, null, null, new WpfApplicationLogger(), null, null);
                // UploadFiles is private and looked up by name; if it is renamed, GetMethod
                // returns null and the Invoke below throws.
                var upload = typeof(DragAndDropCopy).GetMethod("UploadFiles", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                var root = new FiberizerWeb.ViewModels.RootTagViewModel();
                await (Task)upload.Invoke(dragAndDrop, new object[] { root, dropped });
                // The same files dropped again are stored under " (1)" names instead of failing,
                // with .jpeg kept as .jpg and .oxscout as .lmap.
                await (Task)upload.Invoke(dragAndDrop, new object[] { root, dropped });

                Assert.Equal(new[] { "Connector (1).jpg", "Connector.jpg", "Map (1).lmap", "Map.lmap" },
                    (await local.GetFileNames(null)).Select(x => x.Name + "." + x.Extenstion).OrderBy(x => x));
            }
        }

        [Fact]
        public void Sor_files_are_exported_as_csv_tables_of_their_events()
        {
            using (new LocalDatabase())
            {
                var acc = CollectionsAndProjectsTests.DefaultProject();
                var sor = Files(new CollectionRepository()).UploadFile(acc, Upload("Span", ".sor", Sor), new UploadFileSettings());

                // Each selected SOR becomes a CSV entry in the zip; the single file here is entry
                // 0.
                using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(new MemoryStream(NotInTheRepository.ConvertEverySorFileToCsvAndZip(acc, new List<Guid> { sor.Id }))))
                using (var csv = new StreamReader(zip.GetInputStream(zip[0])))
                {
                    // Lines are split on Environment.NewLine, so the CSV writer must use that
                    // separator for the exact-line asserts to match.
                    var lines = csv.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                    Assert.Contains("Laser, 1550", lines); // the simulator writes no optical module id
                    Assert.Equal("1,10.00000,,,2.000,0.200,ES-,1.46800", lines.Single(x => x.StartsWith("1,"))); // the fibre's end
                }
            }
        }

        // A 640 x 240 JPEG frame (a fiberscope image's size) with a fiberscope result as its EXIF description.
        private static byte[] FiberscopeJpeg()
        {
            // All six defect and scratch triplets are zero and the conclusion is Pass; the
            // analysis parameters come from the IECv2ApcSm entry.
            var jpeg = TestFiles.MinimalJpeg();
            var none = new FiberscopeData.Triplet(0, 0, 0);
            var result = new FiberscopeData
            {
                ADefects = none, AScratches = none, BDefects = none, BScratches = none, DDefects = none, DScratches = none,
                Scope = FiberscopeData.FiberscopeType.Anritsu, Conclusion = FiberscopeData.AnalyserConclusion.Pass,
                AllowAnalysis = true, Analysis = AnalysisFactory.GetAnalysisParam(AnalysisParamIndex.IECv2ApcSm)
            };
            // jpeg is passed by ref and replaced with the copy carrying the serialized result; a
            // false return fails the calling test here.
            Assert.True(JpegExif.SerializeImageDataToJpeg(ref jpeg, FiberscopeDataHelpers.SerializeFiberscopeData(result)));
            return jpeg;
        }
    }
}
