using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Brasazo.SorExaminer;
using Caliburn.Micro;
using ClosedXML.Excel;
using Fiberizer.Dal.Models;
using Fiberizer.Tests.Dal;
using Fiberizer.Tests.Reports;
using FiberizerApi.Shared.Models;
using FiberizerApi.Site.Infrastracture;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerShared.ReportGenerator;
using FiberizerWeb;
using FiberizerWeb.Abstract;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.Models;
using FiberizerWeb.Models.Signalr;
using FiberizerWeb.ServiceClients.WebApi;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Dialogs;
using InventoryProj.Common.PCL.Models;
using InventoryProj.Common.PCL.Models.Types;
using InventoryProj.Common.PCL.Utils;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Win32;
using Xunit;
using Module = FiberizerWeb.FiberizerWebDataOperationsService.Module;
using Odf = InventoryProj.Common.PCL.Models.v2.Odf;

namespace Fiberizer.Tests.Cloud
{
    // The cloud stand-in (stubs/FiberizerCloud) started as its own process at a free port of 127.0.0.1, and the program's
    // cloud clients pointed at it as FiberizerCloudSettingsViewModel.TryConnect does: AliveService gives the REST API's
    // address, the credentials are set, CloudDataStore's base address is the API's. The container (IoC) is the run's, so
    // these run one after another with the app-start test.
    [Collection(LocalDatabaseCollection.Name)]
    public class CloudStandInTests : IDisposable
    {
        private const string Email = "tester@example.com";
        private const string Password = "secret";
        private readonly CloudStandIn _server = new CloudStandIn($"{Email}:{Password}");
        private readonly string _site;
        private readonly WebApiClientCredentials _credentials = new WebApiClientCredentials();
        private readonly WcfServicesFactory _wcfServicesFactory = new WcfServicesFactory(new WpfApplicationLogger());
        private readonly Func<Type, string, object> _getInstance = IoC.GetInstance;
        private readonly List<WebApiHubs> _hubs = new List<WebApiHubs>();

        public CloudStandInTests()
        {
            _site = _server.Site;
            // One program's hubs for each store (the view models they hand the events to are WPF's, not used here).
            IoC.GetInstance = (type, key) =>
                type == typeof(WebApiClientCredentials) ? _credentials
                : type == typeof(WcfServicesFactory) ? _wcfServicesFactory
                : type == typeof(WebApiHubs) ? NewHubs()
                : type == typeof(FiberizerCloudServerProvider) ? new FiberizerCloudServerProvider(new LorvarelSettings { CurrentFceServer = _site.TrimEnd('/') })
                : _getInstance(type, key);
        }

        private WebApiHubs NewHubs()
        {
            var hubs = new WebApiHubs(null, null, null, null, null, null, null, _credentials);
            _hubs.Add(hubs);
            return hubs;
        }

        public void Dispose()
        {
            IoC.GetInstance = _getInstance;
            _hubs.ForEach(h => h.Disconnect());
            _server.Dispose();
        }

        private CloudDataStore Connect(string password, out string apiUrl)
        {
            apiUrl = _wcfServicesFactory.CreateAliveServiceClient(_site).GetConnectionInfo().ApiUrl;
            _wcfServicesFactory.SetRemoteAddress(_site);
            _credentials.Init(Email, password);
            var store = new CloudDataStore(new WebApiClient(new WpfApplicationLogger()));
            store.InitWebApiBaseAddress(apiUrl);
            store.InitWebApiFiberizerAgent("Fiberizer.Tests");
            return store;
        }

        [Fact]
        public async Task Signed_in_the_user_gets_the_projects_whose_team_holds_him_and_a_default_one()
        {
            var store = Connect(Password, out _);

            var project = Assert.Single(await store.GetProjects());

            Assert.True(project.IsDefault);
            Assert.Equal(Email, Assert.Single(project.Team).UserName);

            // Sign in keeps the password in the user's registry, protected, and the next start reads it to sign in again;
            // one kept in plain text by an earlier version still reads.
            var settingsKey = @"HKEY_CURRENT_USER\" + LorvarelSettings.RootKeyPath;
            var earlier = Registry.GetValue(settingsKey, nameof(LorvarelSettings.Password), null);
            try
            {
                LorvarelSettings.Load().Password = Password;
                Assert.DoesNotContain(Password, Encoding.UTF8.GetString(Assert.IsType<byte[]>(Registry.GetValue(settingsKey, nameof(LorvarelSettings.Password), null))));
                Assert.Equal(Password, LorvarelSettings.Load().Password);
                Registry.SetValue(settingsKey, nameof(LorvarelSettings.Password), "plain");
                Assert.Equal("plain", LorvarelSettings.Load().Password);
            }
            finally
            {
                Registry.SetValue(settingsKey, nameof(LorvarelSettings.Password), earlier ?? "");
            }
        }

        [Fact]
        public async Task A_wrong_password_is_refused()
        {
            var store = Connect("wrong", out _);

            var refusal = await Assert.ThrowsAsync<WebApiStatusCodeException>(() => store.GetProjects());

            Assert.Equal(HttpStatusCode.Unauthorized, refusal.StatusCode);
            // A refused save fails too, and is not taken for done.
            await Assert.ThrowsAsync<WebApiStatusCodeException>(() => store.SetSorCommonProperties(new List<Guid> { Guid.NewGuid() }, new ApiSorCommonProperties()));
        }

        // The user's default project opened as the program opens it: its hubs connected, then its REST and WCF clients set.
        private async Task<CloudDataStore> OpenDefaultProject()
        {
            var store = Connect(Password, out _);
            await store.SetProjectId((await store.GetProjects()).Single().Id);
            return store;
        }

        [Fact]
        public async Task The_body_of_a_file_that_is_not_there_is_refused_not_given_as_the_errors_bytes()
        {
            var store = await OpenDefaultProject();

            var refusal = await Assert.ThrowsAsync<WebApiStatusCodeException>(() => store.GetFileBody(Guid.NewGuid()));

            Assert.Equal(HttpStatusCode.NotFound, refusal.StatusCode);
        }

        [Fact]
        public async Task A_collection_added_through_one_connection_reaches_the_hubs_of_the_projects_other_connection()
        {
            var first = await OpenDefaultProject();
            await OpenDefaultProject();
            var other = (HubConnection)typeof(WebApiHubs).GetField("_hubConnection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_hubs[1]);
            var received = new StringWriter();
            other.TraceWriter = received;

            await first.AddCollection("Route 8");

            var pushed = new Regex("\"H\":\"CollectionsHub\",\"M\":\"OnAddCollection\".*\"Name\":\"Route 8\"");
            for (var waited = 0; waited < 10000 && !pushed.IsMatch(received.ToString()); waited += 100)
                await Task.Delay(100);
            Assert.Matches(pushed, received.ToString());
        }

        [Fact]
        public async Task Sors_uploaded_into_a_new_collection_are_listed_by_name_a_page_at_a_time_with_their_bodies()
        {
            var store = await OpenDefaultProject();
            var sor = SimulatedSor.ToBytes(SimulatedSor.Blocks());

            var collection = await store.AddCollection("Route 7", null);
            await store.UploadFiles(collection.Id, new[] { "c", "a", "b" }
                .Select(name => new UploadFileModel { Id = Guid.NewGuid(), Name = name, Extension = ".sor", ZippedData = sor.Zip() }).ToList());
            var page = await store.GetCollectionFiles(collection.Id, new GetFilesInfo(2, 2), new FileQuerySettings(null, "name"));

            Assert.Equal("Route 7", Assert.Single(await store.GetCollections(null)).Name);
            Assert.Equal(3, page.Item1);
            var file = Assert.Single(page.Item2);
            Assert.Equal(("c", "sor", 1550), (file.Name, file.Type, ((ApiSorFile)file).NominalWavelenght));
            store.ResetFileBodyCache(file.Id); // the upload's copy, kept by the store
            Assert.Equal(sor, await store.GetFileBody(file.Id));
            // Through WCF: a body larger than the reader's default array quota (16 KB).
            Assert.Equal(1550, SorPersist.Load(await store.GetAnalyzedFileBody(file.Id, AnalyzeSettings.FromSor)).ActualWavelength);
            // A PDF's embedded SOR is taken out beside it, as on the local database.
            await store.UploadFiles(collection.Id, new List<UploadFileModel> { new UploadFileModel { Id = Guid.NewGuid(), Name = "Report", Extension = ".pdf", ZippedData = TestFiles.PdfWithAttachment("Embedded.sor", sor).Zip() } });
            Assert.Contains("Embedded", await store.GetFileNamesWithExtension(collection.Id, ".sor"));
        }

        [Fact]
        public async Task A_location_and_a_cable_from_it_are_read_back_in_the_infrastructure()
        {
            var store = await OpenDefaultProject();
            var cable = new Cable { Id = Guid.NewGuid(), Name = "C1", ProtoCableId = Guid.NewGuid() };
            var location = new Location { Id = Guid.NewGuid(), Name = "Exchange", City = "Leeds", Cables = { cable.Id } };

            await store.AddLocation(location);
            await store.AddCable(cable);
            var graph = (await store.GetInfrastructure()).Graph;

            Assert.Equal(("Exchange", "Leeds", cable.Id), (graph.Locations[location.Id].Name, graph.Locations[location.Id].City, graph.Locations[location.Id].Cables.Single()));
            Assert.Equal(("C1", cable.ProtoCableId), (graph.Cables[cable.Id].Name, graph.Cables[cable.Id].ProtoCableId));
        }

        // A module's prototype (not a cable's) is among the modules, where AddProtoCableTask and the collections panel read them.
        [Fact]
        public async Task A_proto_module_is_read_back_among_the_modules_until_removed()
        {
            var store = await OpenDefaultProject();
            var module = new ProtoCable { Id = Guid.NewGuid(), Name = "M12", IsCable = false };

            await store.AddProtoCable(module);
            var prototypes = (await store.GetInfrastructure()).Prototypes;
            await store.DeleteProtoCables(module.Id);

            Assert.Equal("M12", prototypes.ProtoModules[module.Id].Name);
            Assert.Empty(prototypes.ProtoCables);
            Assert.Empty((await store.GetInfrastructure()).Prototypes.ProtoModules);
        }

        // A trace generated on the server from a scheme (a SOR's) and the project's OTDR, after the parameters proposed for
        // it, as the generate-trace dialog asks them.
        [Fact]
        public async Task A_trace_generated_from_a_scheme_is_a_sor_of_the_project_at_the_wavelength_asked()
        {
            var store = await OpenDefaultProject();
            var otdr = await store.AddOtdr(Fiberizer.Dal.SamplesCreator.CreateDefaultOtdr().ToApiOtdr());
            var sorId = Guid.NewGuid();
            await store.UploadFiles(null, new List<UploadFileModel> { new UploadFileModel { Id = sorId, Name = "a", Extension = ".sor", ZippedData = SimulatedSor.ToBytes(SimulatedSor.Blocks()).Zip() } });
            var schemeId = await store.GenerateOxScheme(null, "route", sorId);

            var proposed = await store.GetAutomaticSorGenParameters(schemeId, otdr.Id, 1550);
            var generated = await store.GenerateSor(null, "generated", schemeId, new SchemeEditorShared.V2.MeasurementParameters
                { Wavelength = 1550, PulseWidth = 100, DistanceRange = proposed.MeasurementParameters.DistanceRange, SamplingResolution = 1, RefractiveIndex = 1.47, AveragingTime = TimeSpan.FromSeconds(15) }, otdr.Id);

            Assert.Equal(10.05, proposed.SchemeParameters.EndToEndLengthInKm, 3); // the SOR's 10 km fibre and the OTDR's 50 m
            Assert.Equal(1550, (int)(await store.GetFileBody(generated)).ToSorData().GeneralParameters.NominalWavelength);
        }

        // A report made on the server as the report dialog asks it: the project's TraceBatches template (its band of batches
        // holding a band of their traces), its first settings set, two SORs of a collection. A template that is gone is refused.
        [Fact]
        public async Task A_report_of_two_sors_is_made_from_the_projects_template_into_their_collection()
        {
            var store = await OpenDefaultProject();
            var collection = await store.AddCollection("Route 9", null);
            await store.UploadFiles(collection.Id, new[] { "a", "b" }
                .Select(name => new UploadFileModel { Id = Guid.NewGuid(), Name = name, Extension = ".sor", ZippedData = SimulatedSor.ToBytes(SimulatedSor.Blocks()).Zip() }).ToList());
            // The program's data store is the cloud one while a cloud project is open; the files' and the report tag's other
            // services are the shell's, not used here.
            IoC.GetInstance = (type, key) => type == typeof(DataStore) ? new DataStore(store, null) { Current = store } : null;
            var sors = ModelProvider.MapPreservingType((await store.GetCollectionFiles(collection.Id, new GetFilesInfo(1, 10), new FileQuerySettings(null, "name"))).Item2).ToList();
            var template = await store.AddReport(new UploadFileModel { Name = "Batches", Extension = ".xlsx", ZippedData = ReportTemplateTests.Template("TraceBatches").Zip() });
            var part = new GenerateReportPart(sors, ModelProvider.LoadReportModels(new[] { template }).ToList());
            var settings = await store.GetReportSettings(template.Id);
            part.SelectedReportSettingMap[template.Id] = new ReportSettingViewModel(settings.Fields, settings.Sets[0]);

            var report = await store.CreateReport(collection.Id, "Route 9 report", ReportMedia.Excel, new List<GenerateReportPart> { part }, 0, "en");
            await store.RemoveReports(new List<Guid> { template.Id });
            var refusal = await Assert.ThrowsAsync<WebApiStatusCodeException>(() => store.CreateReport(collection.Id, "again", ReportMedia.Excel, new List<GenerateReportPart> { part }, 0, "en"));

            Assert.Equal(new[] { "Set A", "Set B" }, settings.Sets.Select(s => s.Name));
            Assert.Equal(new[] { "a", "b", "Route 9 report" }, (await store.GetCollectionFiles(collection.Id, new GetFilesInfo(1, 10), new FileQuerySettings(null, "name"))).Item2.Select(f => f.Name));
            Assert.Equal(report.Id, Assert.Single((await store.GetReportFiles(template.Id, new GetFilesInfo(1, 10), new FileQuerySettings(null, "name"))).Item2).Id);
            Assert.Equal(new[] { "a", "b" }, (await store.GetFile(report.Id)).RightRelations.Select(r => r.RightFile.Name).OrderBy(n => n));
            Assert.Equal(HttpStatusCode.NotFound, refusal.StatusCode);
            using (var workbook = new XLWorkbook(new MemoryStream(await store.GetFileBody(report.Id))))
            {
                var sheet = workbook.Worksheet("Report");
                Assert.Equal("ACME", sheet.Cell("A1").GetText());
                Assert.Equal(new[] { "a", "b" }, new[] { sheet.Cell("A4").GetString(), sheet.Cell("A5").GetString() });
                Assert.Equal(1550, sheet.Cell("B5").GetDouble());
            }
        }

        // A cable instance made from a proto cable and one of its fibres measured in full through the TL1 hub, as its view
        // does it: the instance's refreshed parameters hold the fibre's measurement, its SOR a file of the project.
        [Fact]
        public async Task A_cable_instances_fibre_measured_in_full_is_in_its_refreshed_parameters()
        {
            var store = await OpenDefaultProject();
            var fibreType = Guid.NewGuid();
            var instanceId = await store.GenerateCableInstance(Guid.NewGuid(), "Drum 4", new CableInstanceParameters
            {
                CreationParameters = new CreationParameters { SerialNumber = "S4", Length = 2 },
                FiberMeasurements = new Dictionary<string, FiberMeasurement> { ["0_1"] = new FiberMeasurement { ProtoFiberId = fibreType } }
            });
            var tl1 = new Tl1ServiceHubWrapper { ProjectId = (await store.GetProjects()).Single().Id, OtdrId = Guid.NewGuid() };
            await tl1.InitializeAsync();

            await tl1.HubProxy.Invoke<Dictionary<double, WavelengthMeasurement>>("GenerateTraceFull", new[] { new MeasurementParameters
                { Wavelength = 1310, PulseWidth = 30, DistanceRange = 10, SamplingResolution = 1, AveragingTime = TimeSpan.FromSeconds(15) } }, "Drum 4 fibre 2", instanceId, "0_1");
            var measured = (await store.GetRefreshedCableInstanceParameters(instanceId)).FiberMeasurements["0_1"].WavelengthMeasurements[1310];

            Assert.Equal(1310, (int)(await store.GetFileBody(measured.SorFileId)).ToSorData().GeneralParameters.NominalWavelength);
            Assert.Equal("Drum 4", await store.GetFirstCableInstanceFileNameHavingProtoFiberId(fibreType));
        }

        // Two patch cords between one pair of connector types (FC/UPC and SC/APC ODFs of two cables), saved and read back,
        // are the connectors the ODF's fibre-to-fibre list shows (the location's view models as the program builds them).
        [Fact]
        public async Task An_odfs_patch_cords_of_one_connector_pair_are_read_back_as_its_fibres_connectors()
        {
            var store = await OpenDefaultProject();
            var odfTypes = (await store.GetInfrastructure()).Prototypes.OdfTypes.Values;
            var (a, b) = (NewCable(), NewCable());
            var odfA = NewOdf(1, a, odfTypes.First(t => t.DefaultOpticalConnectorType == OpticalConnectorType.FcUpc));
            var odfB = NewOdf(2, b, odfTypes.First(t => t.DefaultOpticalConnectorType == OpticalConnectorType.ScApc));
            foreach (var fiber in new[] { 0, 1 })
            {
                var cord = "FcUpc-ScApc_" + (fiber + 1);
                odfA.FiberToFiberConnections[a.Id.FiberKey(0, fiber)] = new FiberAndConnectorType { FiberKey = b.Id.FiberKey(0, fiber), ConnectorTypeKey = cord };
                odfB.FiberToFiberConnections[b.Id.FiberKey(0, fiber)] = new FiberAndConnectorType { FiberKey = a.Id.FiberKey(0, fiber), ConnectorTypeKey = cord };
            }

            await store.AddCable(a);
            await store.AddCable(b);
            await store.AddLocation(new Location { Id = Guid.NewGuid(), Cables = { a.Id, b.Id }, Odfs = { [1] = odfA, [2] = odfB } });
            var provider = new InfrastructureProvider();
            provider.Initialize(await store.GetInfrastructure());
            IoC.GetInstance = (type, key) =>
                type == typeof(InfrastructureProvider) ? provider
                : type == typeof(IOdfFiberToPortConnectionList) ? new OdfFiberToPortConnectionListViewModel()
                : type == typeof(IOdfFiberToFiberConnectionList) ? new OdfFiberToFiberConnectionListViewModel()
                : type == typeof(IOdfFiberToFiberConnectionHelper) ? (object)new OdfFiberToFiberConnectionHelper()
                : null;
            var odf = ModelProvider.LoadLocationViewModels(provider.Graph).Single().OdfsViewModel.Single(x => x.Odf.Id == 1);
            odf.Update();

            Assert.Equal(new[] { "FcUpc-ScApc_1", "FcUpc-ScApc_2" }, odf.OdfFiberConnections.OdfFiberToFiberConnectionList.Items.Select(x => x.Connector));
        }

        private static Cable NewCable() => new Cable { Id = Guid.NewGuid(), Modules = { new Module { Fibers = { new Fiber { Id = 0 }, new Fiber { Id = 1 } } } } };

        // An ODF of the type on the cable, its fibres on the first ports.
        private static Odf NewOdf(int id, Cable cable, OdfType type)
        {
            var odf = new Odf { Id = id, Cable = cable.Id, OdfTypeId = type.Id };
            foreach (var fiber in cable.Modules[0].Fibers)
                odf.FiberToPortConnections[cable.Id.FiberKey(0, fiber.Id)] = type.Ports[fiber.Id];
            return odf;
        }
    }
}
