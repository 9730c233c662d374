using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ServiceClients.WebApi;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    // The cloud account: connects the cloud data store (REST API, WCF services, hubs) to the server of the settings.
    public class FiberizerCloudSettingsViewModel : SettingsPartViewModel
    {
        private readonly FiberizerCloudServerProvider _serverProvider;
        private readonly WcfServicesFactory _wcfServicesFactory;
        private readonly CloudDataStore _cloudDataStore;
        private readonly WebApiClientCredentials _credentials;
        private readonly IApplicationLogger _applicationLogger;
        private bool _isConnected;

        public FiberizerCloudSettingsViewModel(FiberizerCloudServerProvider serverProvider, WcfServicesFactory wcfServicesFactory,
            CloudDataStore cloudDataStore, WebApiClientCredentials credentials, IApplicationLogger applicationLogger)
            : base("Fiberizer Cloud")
        {
            _serverProvider = serverProvider;
            _wcfServicesFactory = wcfServicesFactory;
            _cloudDataStore = cloudDataStore;
            _credentials = credentials;
            _applicationLogger = applicationLogger;
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            private set
            {
                if (_isConnected == value)
                    return;
                _isConnected = value;
                NotifyOfPropertyChange(() => IsConnected);
            }
        }

        // Asks the server where its REST API is, points the clients at it with the user's credentials and lists the
        // user's cloud projects.
        public async Task TryConnect(string email, string password)
        {
            var server = _serverProvider.ActiveConnection;
            if (server == null)
                return;
            try
            {
                var connectionInfo = await _wcfServicesFactory.CreateAliveServiceClient(server.ServerUrl).GetConnectionInfoAsync();
                server.ApiUrl = connectionInfo.ApiUrl;
                _wcfServicesFactory.SetRemoteAddress(server.ServerUrl);
                _credentials.Init(email, password);
                _cloudDataStore.InitWebApiBaseAddress(server.ApiUrl);
                _cloudDataStore.InitWebApiFiberizerAgent("Fiberizer Desktop Plus " + AssemblyHelper.GetCurrentVersion());
                await IoC.Get<ShellViewModel>().LoadCloudProjects();
                IsConnected = true;
            }
            catch (Exception ex)
            {
                _applicationLogger.Error(ex, "Cannot connect to the cloud server {@server}", server.ServerUrl);
                _credentials.Reset();
                IsConnected = false;
            }
        }
    }
}
