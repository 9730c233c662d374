/*
 * Database-backed tests of scheme and SOR generation, each run inside a LocalDatabase scope. The
 * first uploads a simulated SOR and generates a scheme from it, uploads a V1 scheme as text and
 * stores an OTDR. It then checks the proposed generation parameters and their account scoping, and
 * simulates both schemes into SORs whose backscatter, reflectance and end distance are checked.
 * The second builds a link map from two copies of one trace and generates a scheme from it.
 * Uploaded zips the bytes and returns the id of the single stored file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.OtdrDataFormat;
using Fiberizer.Dal;
using Fiberizer.Dal.Utils;
using Fiberizer.Tests.Dal;
using FiberizerShared;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.Site.DataAccessLayer.Context;
using FiberizerWeb.Site.Services;
using NativeFeatures;
using SchemeEditorShared.V2;
using SchemeEditorShared.V2.Serialization.Extensions;
using Xunit;

namespace Fiberizer.Tests.Scheme
{
    /// <summary>
    /// xUnit runs tests that share a collection one after another, so these tests do not run
    /// alongside others that use the same local database.
    /// </summary>
    [Collection(LocalDatabaseCollection.Name)]
    public class SchemeSimulationTests
    {
        [Fact]
        public void A_scheme_generated_from_a_SOR_and_a_stored_V1_scheme_are_simulated_into_SORs()
        {
            using (new LocalDatabase())
            {
                var acc = CollectionsAndProjectsTests.DefaultProject();
                var fromSor = NotInTheRepository.GenerateOxScheme(acc, null, "From SOR", Uploaded(acc, "Trace", ".sor", SimulatedSor.ToBytes(SimulatedSor.Blocks())));
                var v1 = Uploaded(acc, "Old", ".oxscheme", Encoding.UTF8.GetBytes(SchemeSerializationTests.V1));
                // The OTDR's Parameters JSON lists one 1550 nm entry, the wavelength later passed
                // to GetAutomaticSorGenParameters and used in the measurement.
                var otdr = new FiberizerWeb.Site.DataAccessLayer.Entities.Otdr
                {
                    Id = Guid.NewGuid(), AccountId = acc.AccountId, SupplierName = "TraceGen", MainframeId = "1", OpticalModuleSerialNumber = "1", SoftwareVersion = "1", InnerFiberLengthInMeters = 2, MaxNumberOfSamplingPoints = 256000,
                    Parameters = "[{\"Wavelength\":1550,\"DynamicRange\":42,\"OpticalConnectorType\":\"FC/UPC\"}]"
                };
                using (var ctx = new OxDataContext())
                {
                    // Reads the generated scheme back from its zipped file body. Single requires
                    // exactly one Fiber, and its length is expected to be 10 to three decimal
                    // places.
                    var fibre = ctx.Files.Include("FileBody").Single(f => f.Id == fromSor).GetUnzippedData().ToScheme().Elements.OfType<Fiber>().Single();
                    Assert.Equal(10, fibre.Length, 3);
                    // The OTDR row must be saved before its Id is passed to the parameter proposal
                    // and the SOR generation below.
                    ctx.Otdrs.Add(otdr);
                    ctx.SaveChanges();
                }

                // the proposed parameters are read from the project's own scheme and OTDR only
                Assert.Equal(10.002, NotInTheRepository.GetAutomaticSorGenParameters(acc, fromSor, otdr.Id, 1550).SchemeParameters.EndToEndLengthInKm, 3);
                // A project with a fresh random AccountId owns neither the scheme nor the OTDR.
                Assert.Throws<NotFoundIdException>(() => NotInTheRepository.GetAutomaticSorGenParameters(new Fiberizer.Dal.Models.CurrentProject { AccountId = Guid.NewGuid() }, fromSor, otdr.Id, 1550));

                var measurement = new MeasurementParameters { Wavelength = 1550, PulseWidth = 100, DistanceRange = 20, SamplingResolution = 2, RefractiveIndex = 1.468, AveragingTime = TimeSpan.FromSeconds(15) };
                // ToList runs both generations here, in array order, so simulated[0] comes from
                // the SOR-derived scheme and simulated[1] from the V1 scheme.
                var sors = new[] { fromSor, v1 }.Select(id => NotInTheRepository.GenerateSor(acc, null, "Simulated " + id, id, measurement, otdr.Id, new NativeFeaturesWrapper())).ToList();

                using (var ctx = new OxDataContext())
                {
                    var simulated = sors.Select(id => ctx.Files.Include("FileBody").Single(f => f.Id == id).GetUnzippedData().ToSorData()).ToList();
                    // The SOR's backscatter is the line's: the connector's reflectance comes out near its -45 dB.
                    Assert.Equal(-81, simulated[0].FixedParameters.BackscatterCoefficient);
                    Assert.InRange(simulated[0].ToFiberizerModel().KeyEvents[0].EventReflectance.Value, -52, -45);
                    // The last key event's propagation time is converted with the same refractive
                    // index used in the measurement (1.468), giving the V1 line's end at about
                    // 12.5.
                    Assert.Equal(12.5, simulated[1].ToFiberizerModel().KeyEvents.Last().EventPropagationTime.ToLen(1.468).Value, 1);
                }
            }
        }

        [Fact]
        public void A_scheme_generated_from_a_link_map_of_two_traces_of_one_wavelength_has_their_fibre()
        {
            using (new LocalDatabase())
            {
                var acc = CollectionsAndProjectsTests.DefaultProject();
                // Both uploads carry identical simulated SOR bytes and differ only in name, so the
                // two traces share one wavelength.
                var sors = new[] { "A", "B" }.Select(name => Uploaded(acc, name, ".sor", SimulatedSor.ToBytes(SimulatedSor.Blocks()))).ToList();
                var linkMap = new OperationRepository(new NativeFeaturesWrapper()).CreateLinkMap(acc, null, "Map", sors, 0.2);

                var scheme = NotInTheRepository.GenerateOxScheme(acc, null, "From map", linkMap);

                // The scheme built from the link map is read back like the one generated from a
                // single SOR and must contain exactly one fibre of length 10.
                using (var ctx = new OxDataContext())
                    Assert.Equal(10, ctx.Files.Include("FileBody").Single(f => f.Id == scheme).GetUnzippedData().ToScheme().Elements.OfType<Fiber>().Single().Length, 3);
            }
        }

        /// <summary>
        /// Zips the raw bytes, uploads them as one file through the IFilesRepository interface and
        /// takes Item2 of the result. Single fails unless exactly one file came back.
        /// </summary>
        private static Guid Uploaded(Fiberizer.Dal.Models.CurrentProject acc, string name, string extension, byte[] data) =>
            ((IFilesRepository)new FilesRepository(new NativeFeaturesWrapper(), new CollectionRepository(), new DapperContext(), new WpfApplicationLogger())).UploadFiles(acc, null, new List<UploadFileModel>
            {
                new UploadFileModel { Name = name, Extension = extension, ZippedData = ZipUtility.Zip(data) }
            }).Item2.Single().Id;
    }
}
