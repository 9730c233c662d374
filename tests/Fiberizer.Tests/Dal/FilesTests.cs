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
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using NativeFeatures;
using Xunit;
using File = FiberizerWeb.Site.DataAccessLayer.Entities.File;

namespace Fiberizer.Tests.Dal
{
    [Collection(LocalDatabaseCollection.Name)]
    public class FilesTests
    {
        private static readonly byte[] Sor = SimulatedSor.ToBytes(SimulatedSor.Blocks());

        private static UploadFileModel Upload(string name, string extension, byte[] data) =>
            new UploadFileModel { Name = name, Extension = extension, ZippedData = ZipUtility.Zip(data) };

        private static IFilesRepository Files(ICollectionsRepository collections) =>
            new FilesRepository(new NativeFeaturesWrapper(), collections, new DapperContext(), new TestLogger());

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

                var result = files.UploadFiles(acc, route.Id, new List<UploadFileModel>
                {
                    Upload("Trace 10", ".sor", Sor), Upload("Trace 2", ".sor", Sor), Upload("trace 1.sor", "sor", Sor),
                    Upload("Scheme", ".oxscheme", Encoding.UTF8.GetBytes("<Scheme />")), Upload("Map", ".lmap", Encoding.UTF8.GetBytes("{}")),
                    Upload("Olts", ".oxlts", Encoding.UTF8.GetBytes("{}")), Upload("Connector", ".JPEG", FiberscopeJpeg()),
                    Upload("Table", ".xlsx", new byte[] { 1 }), Upload("Notes", ".txt", new byte[] { 1 })
                });

                Assert.Equal(("Notes", FiberizerLocError.CannotUploadFileWithUnknownFormat), (result.Item1.Single().Name, result.Item1.Single().Error.Value));
                Assert.Equal(Sor, System.IO.File.ReadAllBytes(Path.Combine(db.DataFolder, "route 1", "trace 2.sor")));
                Assert.True(System.IO.File.Exists(Path.Combine(db.DataFolder, "route 1", "connector.jpg")));
                Assert.Equal(8, files.GetCollectionFilesCount(acc, route.Id));
                Assert.Equal(0, files.GetRootFilesCount(acc));

                var byName = new FileQuerySettings(null, "Name");
                Assert.Equal(new[] { "Trace 2.sor", "Trace 10.sor" }, Names(await files.GetCollectionFiles(acc, route.Id, null, new GetFilesInfo(3, 3), byName)));
                Assert.Equal(7, NotInTheRepository.GetFilePositionInTag(acc, route.Id, result.Item2.Single(x => x.Name == "Trace 10").Id, byName));
                var sors = new FileQuerySettings(new FileTypeFilter(FileType.Sor), "Name DESC");
                Assert.Equal(new[] { "Trace 10.sor", "Trace 2.sor", "trace 1.sor" }, Names(await files.GetCollectionFiles(acc, route.Id, null, new GetFilesInfo(1, 10), sors)));
                Assert.Equal(3, files.GetCollectionFilesCount(acc, route.Id, sors));
                var byType = Names(await files.GetAllFiles(acc, null, new GetFilesInfo(1, 3), new FileQuerySettings(null, "Type,Name")));
                Assert.Equal(new[] { "Table.xlsx", "Connector.jpg", "Map.lmap" }, byType);
                var sor = (await files.GetCollectionFiles(acc, route.Id, null, new GetFilesInfo(1, 1), sors)).OfType<SorFile>().Single();
                Assert.Equal(1550, sor.NominalWaveLength);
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

                var pdf = files.UploadFile(acc, Upload("Report", ".pdf", PdfWithAttachment("Embedded.sor", Sor)), new UploadFileSettings());
                var withRelations = files.GetFile(acc, pdf.Id, includeRelations: true);
                Assert.Equal(("Embedded", RelationType.PdfContainsSor), (withRelations.RightRelations.Single().RightFile.Name, (RelationType)withRelations.RightRelations.Single().Type));
                Assert.Equal(new[] { "Embedded.sor", "Report.pdf" }, Names(await files.GetRootFiles(acc, null, new GetFilesInfo(1, 10))));

                var ab = files.UploadBidirFile(acc, null, new UploadBidirFileModel { AB = Upload("A", ".sor", Sor), BA = Upload("B", ".sor", Sor) });
                Assert.Equal("1550nm", ab.Name);
                Assert.Equal(new[] { "AB", "BA" }, collections.GetCollections(acc, null).Select(x => x.Name));
                using (var ctx = new OxDataContext())
                {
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

                Assert.Throws<ConflictException>(() => files.UploadFile(acc, Upload("TRACE", ".sor", Sor), new UploadFileSettings { CollectionId = route.Id }));
                Assert.Equal("Trace (1)", files.UploadFile(acc, Upload("Trace", ".sor", Sor), new UploadFileSettings { CollectionId = route.Id, Mode = UploadFileMode.Rename }).Name);

                files.PatchFile(acc, file.Id, new PatchFile("Renamed", null));
                Assert.True(System.IO.File.Exists(Path.Combine(db.DataFolder, "renamed.sor")));
                Assert.False(System.IO.File.Exists(Path.Combine(db.DataFolder, "route", "trace.sor")));

                files.UpdateFileBody(acc, file.Id, ZipUtility.Zip(new byte[] { 7 }));
                Assert.Equal(new byte[] { 7 }, System.IO.File.ReadAllBytes(Path.Combine(db.DataFolder, "renamed.sor")));
                Assert.Equal(new byte[] { 7 }, files.GetFile(acc, file.Id, includeFileBody: true).GetUnzippedData());

                NotInTheRepository.MoveFiles(acc, new List<Guid> { file.Id }, route.Id);
                Assert.Equal(new byte[] { 7 }, System.IO.File.ReadAllBytes(Path.Combine(db.DataFolder, "route", "renamed.sor")));
                Assert.False(System.IO.File.Exists(Path.Combine(db.DataFolder, "renamed.sor")));

                files.RemoveFiles(acc, new List<Guid> { file.Id });
                Assert.False(System.IO.File.Exists(Path.Combine(db.DataFolder, "route", "renamed.sor")));
                Assert.Throws<NotFoundIdException>(() => files.GetFile(acc, file.Id));
                Assert.Throws<NotFoundIdException>(() => files.RemoveFiles(acc, new List<Guid> { file.Id }));
            }
        }

        // A 640 x 240 JPEG frame (a fiberscope image's size) with a fiberscope result as its EXIF description.
        private static byte[] FiberscopeJpeg()
        {
            var jpeg = new byte[]
            {
                0xFF, 0xD8,
                0xFF, 0xE0, 0x00, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0,
                0xFF, 0xC0, 0x00, 0x0B, 8, 0x00, 0xF0, 0x02, 0x80, 1, 1, 0x11, 0,
                0xFF, 0xDA, 0x00, 0x08, 1, 1, 0, 0, 0x3F, 0, 0x12, 0x34,
                0xFF, 0xD9
            };
            var none = new FiberscopeData.Triplet(0, 0, 0);
            var result = new FiberscopeData
            {
                ADefects = none, AScratches = none, BDefects = none, BScratches = none, DDefects = none, DScratches = none,
                Scope = FiberscopeData.FiberscopeType.Anritsu, Conclusion = FiberscopeData.AnalyserConclusion.Pass,
                AllowAnalysis = true, Analysis = AnalysisFactory.GetAnalysisParam(AnalysisParamIndex.IECv2ApcSm)
            };
            Assert.True(JpegExif.SerializeImageDataToJpeg(ref jpeg, FiberscopeDataHelpers.SerializeFiberscopeData(result)));
            return jpeg;
        }

        // Catalog, pages, a page, the file specification and its uncompressed embedded-file stream; xref and trailer.
        private static byte[] PdfWithAttachment(string name, byte[] data)
        {
            var latin1 = Encoding.GetEncoding("ISO-8859-1");
            var pdf = new MemoryStream();
            var offsets = new List<long>();
            void Write(string text) => pdf.Write(latin1.GetBytes(text), 0, text.Length);
            void Object(string body, byte[] stream = null)
            {
                offsets.Add(pdf.Position);
                Write($"{offsets.Count} 0 obj\n{body}\n");
                if (stream != null)
                {
                    Write("stream\n");
                    pdf.Write(stream, 0, stream.Length);
                    Write("\nendstream\n");
                }
                Write("endobj\n");
            }

            Write("%PDF-1.4\n");
            Object($"<< /Type /Catalog /Pages 2 0 R /Names << /EmbeddedFiles << /Names [({name}) 4 0 R] >> >> >>");
            Object("<< /Type /Pages /Kids [3 0 R] /Count 1 >>");
            Object("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 200 200] >>");
            Object($"<< /Type /Filespec /F ({name}) /EF << /F 5 0 R >> >>");
            Object($"<< /Type /EmbeddedFile /Length {data.Length} >>", data);
            var xref = pdf.Position;
            Write($"xref\n0 {offsets.Count + 1}\n0000000000 65535 f\r\n");
            offsets.ForEach(o => Write($"{o:D10} 00000 n\r\n"));
            Write($"trailer\n<< /Size {offsets.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return pdf.ToArray();
        }

        private class TestLogger : IApplicationLogger
        {
            public void Error(Exception exception, string messageTemplate) { }
            public void Error<T>(Exception exception, string messageTemplate, T propertyValue) { }
            public void Information(string messageTemplate) { }
            public void Information<T>(string messageTemplate, T propertyValue) { }
            public void Information<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1) { }
            public void Information(string messageTemplate, params object[] propertyValues) { }
            public void Debug(string messageTemplate) { }
            public void Debug<T>(string messageTemplate, T propertyValue) { }
            public void Debug<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1) { }
            public void Verbose(string messageTemplate) { }
            public void Verbose<T>(string messageTemplate, T propertyValue) { }
            public void Verbose<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1) { }
        }
    }
}
