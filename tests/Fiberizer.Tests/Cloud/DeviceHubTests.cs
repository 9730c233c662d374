/*
 * Runs the RTU and TL1 hub wrappers against a local cloud server process by swapping the
 * process-wide IoC.GetInstance delegate for one that hands back this test's server provider and
 * credentials. The constructor starts the server, fills the credentials, points IoC at the site,
 * then finds the user's only project through WebApiClient and makes it current. Dispose puts back
 * the delegate captured at construction and stops the server. Each test sets ProjectId (and a
 * device id) on a wrapper, awaits InitializeAsync, then calls hub methods by name through
 * HubProxy.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Brasazo.SorExaminer;
using Caliburn.Micro;
using Fiberizer.Tests.Dal;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.LorvarelService;
using FiberizerWeb.ServiceClients.WebApi;
using RtuApi.Shared.Models;
using Xunit;

namespace Fiberizer.Tests.Cloud
{
    // The device hubs through the program's wrappers (RtuHubWrapper, Tl1ServiceHubWrapper, joined by IoC to the server of the
    // settings and the credentials), calling what the RTU and TL1 view models call, against the stand-in cloud server
    // (stubs/FiberizerCloud) started as its own process. IoC is process-wide: the tests run with the others that set it.
    [Collection(LocalDatabaseCollection.Name)]
    public class DeviceHubTests : IDisposable
    {
        /// <summary>
        /// Captured before UseServer replaces it, so Dispose can restore the delegate that other
        /// tests in the collection rely on.
        /// </summary>
        private readonly Func<Type, string, object> _ioc = IoC.GetInstance;
        private readonly CloudStandIn _server = new CloudStandIn();
        private readonly string _site;
        private readonly WebApiClient _webApi;
        private readonly Guid _projectId;
        private readonly WebApiClientCredentials _credentials = new WebApiClientCredentials();

        public DeviceHubTests()
        {
            // The same slash-less site string is used both for the IoC server provider and as the
            // REST base address.
            _site = _server.Site.TrimEnd('/');
            _credentials.Init("user@example.com", "password");
            UseServer(_site);
            // The user's default project, through the REST API as the program opens it.
            _webApi = new WebApiClient(new WpfApplicationLogger());
            _webApi.SetBaseAddress(_site);
            // Constructors cannot await, so .Result blocks; Single() fails the constructor, and
            // with it every test, if the server lists zero or several projects.
            _projectId = _webApi.GetProjects().Result.Single().Id;
            _webApi.SetProjectId(_projectId, null);
        }

        public void Dispose()
        {
            // Restored before the server stops, so the replaced delegate never outlives this
            // instance.
            IoC.GetInstance = _ioc;
            _server.Dispose();
        }

        [Fact]
        public async Task Rtu_summary_after_setting_its_ports_count_has_that_many_ports()
        {
            // A fresh RtuId per run keeps this test's device apart from any other on the server.
            var rtu = new RtuHubWrapper { ProjectId = _projectId, RtuId = Guid.NewGuid(), RtuBaseAddress = "rtu-1" };
            await rtu.InitializeAsync();

            // The hub answers true when the count is accepted; the summary read next should then
            // list 6 ports, each in state "idle".
            Assert.True(await rtu.HubProxy.Invoke<bool>("SetRtuPortsCountAsync", 6));
            var summary = await rtu.HubProxy.Invoke<ApiRtuSummary>("GetRtuSummaryAsync");

            Assert.Equal(6, summary.Ports.Count);
            Assert.All(summary.Ports, port => Assert.Equal("idle", port.State));
        }

        [Fact]
        public async Task Tl1_full_measurement_gives_a_sor_file_of_the_project_with_the_wavelength_and_pulse_asked()
        {
            var tl1 = new Tl1ServiceHubWrapper { ProjectId = _projectId, OtdrId = Guid.NewGuid() };
            await tl1.InitializeAsync();

            // Parameters are set before the measurement, so the stored trace must carry wavelength
            // 1310 and pulse width 30.
            await tl1.HubProxy.Invoke("SetOtdrParameters", new MeasurementParameters
            {
                Wavelength = 1310, PulseWidth = 30, DistanceRange = 10, SamplingResolution = 1, AveragingTime = TimeSpan.FromSeconds(15)
            });
            // The result is the id of a file stored in the project, read back below through the
            // REST client set up in the constructor.
            var sorFileId = await tl1.HubProxy.Invoke<Guid>("RunAndGetFullMeasurement", "measured");

            var sor = SorPersist.Load(await _webApi.GetFileBody(sorFileId));
            Assert.Equal(1310, sor.ActualWavelength);
            Assert.Equal(30, sor.FixedParametersPulseWidth);
        }

        [Fact]
        public async Task With_no_server_address_the_calls_fail_as_the_client_fails_them_when_not_connected()
        {
            // A null CurrentFceServer: InitializeAsync then completes without throwing, but
            // IsInitialized stays false and hub calls throw.
            UseServer(null);
            var rtu = new RtuHubWrapper { ProjectId = _projectId };
            await rtu.InitializeAsync();

            Assert.False(rtu.IsInitialized);
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => rtu.HubProxy.Invoke<ApiRtuSummary>("GetRtuSummaryAsync"));
            Assert.Contains("disconnected", error.Message);
        }

        private void UseServer(string site)
        {
            var server = new FiberizerCloudServerProvider(new LorvarelSettings { CurrentFceServer = site });
            // The key is ignored; every type except WebApiClientCredentials resolves to the one
            // provider built here.
            IoC.GetInstance = (type, key) => type == typeof(WebApiClientCredentials) ? _credentials : (object)server;
        }
    }
}
