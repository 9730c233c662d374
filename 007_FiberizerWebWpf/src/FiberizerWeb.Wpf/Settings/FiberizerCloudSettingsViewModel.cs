/*
 * Signs the user in to a cloud server and keeps the account's state. The constructor fills Servers
 * from a JSON list in the current user's registry, and the server, e-mail and password from the
 * settings. SignIn normalizes the address, makes it the active connection and calls TryConnect.
 * TryConnect asks the server for its API address, sets the shared credentials and data store, and
 * loads the cloud projects. Settings, cache and server list change only after that succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Fiberizer.Common;
using FiberizerShared;
using FiberizerWeb.Infrastructure;
using FiberizerWeb.ServiceClients.WebApi;
using FiberizerWeb.Utils;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Dialogs;
using InventoryProj.Common.PCL.Utils;
using Languages;
using Microsoft.Win32;

namespace FiberizerWeb.Shared.ViewModels.Settings
{
    // The cloud account: the server (one of the FCE server list, CloudSettings), the e-mail and password; signing in
    // keeps them in the settings (CurrentFceServer, Email, Password) and the credentials cache (per server) and connects
    // the cloud data store (REST API, WCF services, hubs) to the server; signing out forgets them.
    public class FiberizerCloudSettingsViewModel : SettingsPartViewModel
    {
        private const string CloudSettingsValueName = "CloudSettings";
        private readonly FiberizerCloudServerProvider _serverProvider;
        private readonly WcfServicesFactory _wcfServicesFactory;
        private readonly CloudDataStore _cloudDataStore;
        private readonly WebApiClientCredentials _credentials;
        private readonly IApplicationLogger _applicationLogger;
        private readonly LorvarelSettings _settings;
        private readonly CloudCredentialsCache _credentialsCache;
        private bool _isConnected;
        private string _server;
        private string _email;
        private string _password;
        private string _error;

        public FiberizerCloudSettingsViewModel(FiberizerCloudServerProvider serverProvider, WcfServicesFactory wcfServicesFactory,
            CloudDataStore cloudDataStore, WebApiClientCredentials credentials, IApplicationLogger applicationLogger,
            LorvarelSettings settings, CloudCredentialsCache credentialsCache)
            : base("Fiberizer Cloud")
        {
            _serverProvider = serverProvider;
            _wcfServicesFactory = wcfServicesFactory;
            _cloudDataStore = cloudDataStore;
            _credentials = credentials;
            _applicationLogger = applicationLogger;
            _settings = settings;
            _credentialsCache = credentialsCache;
            // Only the stored addresses are shown; when nothing is stored or reading fails, the
            // list starts empty.
            Servers = new BindableCollection<string>(LoadCloudSettings().Connections.Select(c => c.ServerUrl));
            // Setting the fields rather than the properties skips the cache lookup in the Server
            // setter, so the e-mail and password shown at start come from the settings.
            _server = settings.CurrentFceServer;
            _email = settings.Email;
            _password = settings.Password;
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            // Caliburn.Micro's guard convention enables SignIn and SignOut from CanSignIn and
            // CanSignOut, so both are re-raised whenever the connection state changes.
            private set
            {
                if (_isConnected == value)
                    return;
                _isConnected = value;
                NotifyOfPropertyChange(() => IsConnected);
                NotifyOfPropertyChange(() => CanSignIn);
                NotifyOfPropertyChange(() => CanSignOut);
            }
        }

        // The FCE servers' addresses.
        public BindableCollection<string> Servers { get; }

        public string Server
        {
            get { return _server; }
            set
            {
                if (_server == value)
                    return;
                _server = value;
                NotifyOfPropertyChange(() => Server);
                NotifyOfPropertyChange(() => CanSignIn);
                // Picking a server with a cache record replaces both fields. For example, a server
                // signed out earlier brings back its e-mail with an empty password, because
                // SignOut caches the password as empty.
                if (!string.IsNullOrEmpty(value) && _credentialsCache.TryGet(value, out var record))
                {
                    Email = record.Email;
                    Password = record.Password;
                }
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                if (_email == value)
                    return;
                _email = value;
                NotifyOfPropertyChange(() => Email);
                NotifyOfPropertyChange(() => CanSignIn);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (_password == value)
                    return;
                _password = value;
                NotifyOfPropertyChange(() => Password);
                NotifyOfPropertyChange(() => CanSignIn);
            }
        }

        // Why the last sign-in failed.
        public string Error
        {
            get { return _error; }
            private set
            {
                _error = value;
                NotifyOfPropertyChange(() => Error);
            }
        }

        public bool CanSignIn => !IsConnected && !Server.IsNullOrEmpty() && !Email.IsNullOrEmpty() && !Password.IsNullOrEmpty();

        public async Task SignIn()
        {
            var server = Server.Trim().TrimEnd('/');
            Error = null;
            // TryConnect reads the server from the provider, so it must be set first. It stays set
            // even when the connection fails.
            _serverProvider.ActiveConnection = new ConnectionInfo { ServerUrl = server };
            await TryConnect(Email, Password);
            // TryConnect catches its own exceptions and only leaves IsConnected false, so failure
            // is detected here.
            if (!IsConnected)
            {
                Error = Strings.IDS_Server_doesnt_exist_or_access_denied;
                return;
            }
            // Settings and cache change only after a successful connection, so a failed attempt
            // keeps the last working account.
            _settings.CurrentFceServer = server;
            _settings.Email = Email;
            _settings.Password = Password;
            _credentialsCache.AddOrUpdate(new CloudCredentialsCache.Record { Name = server, Email = Email, Password = Password });
            // The registry is written only for a new server. A registry exception leaves SignIn
            // after the settings and cache were already updated.
            if (!Servers.Contains(server))
            {
                Servers.Add(server);
                SaveCloudSettings();
            }
        }

        public bool CanSignOut => IsConnected;

        public void SignOut()
        {
            // The e-mail is cleared in the settings but kept in the cache and in Email, so signing
            // in again to this server needs only the password.
            _settings.Email = string.Empty;
            _settings.Password = string.Empty;
            if (!Server.IsNullOrEmpty())
                _credentialsCache.AddOrUpdate(new CloudCredentialsCache.Record { Name = Server.Trim().TrimEnd('/'), Email = Email, Password = string.Empty });
            Password = string.Empty;
            _credentials.Reset();
            IsConnected = false;
            IoC.Get<ShellViewModel>().ResetCloudProjects();
        }

        // The FCE server list's dialog: servers added or removed there are kept, the credentials of removed ones dropped.
        public async Task EditServers()
        {
            // Each address is passed twice to its connection view model. Every connection gets the
            // full list through Initialize before the dialog opens.
            var dialog = new FceListDialogViewModel(Servers.Select(s => new ConnectionInfoViewModel(s, s, null, true, false)));
            foreach (var connection in dialog.Connections)
                connection.Initialize(dialog.Connections);
            await IoC.Get<IWindowManager>().ShowDialogAsync(dialog);
            if (!dialog.IsOkPressed)
                return;
            Servers.Clear();
            Servers.AddRange(dialog.Connections.Select(c => c.ServerUrl.StringValue.Trim().TrimEnd('/')).Distinct());
            _credentialsCache.SyncNames(Servers.ToArray());
            SaveCloudSettings();
        }

        private CloudSettings LoadCloudSettings()
        {
            try
            {
                // CreateSubKey opens the key or creates it, so a first run reaches the empty-list
                // fallback instead of a null key.
                using (var key = Registry.CurrentUser.CreateSubKey(LorvarelSettings.RootKeyPath))
                {
                    if (key.GetValue(CloudSettingsValueName) is string json)
                        return JsonConverterHelper.Deserialize<CloudSettings>(json);
                }
            }
            catch (Exception e)
            {
                // Reading and parsing errors are logged, not thrown.
                _applicationLogger.Error(e, "Failed to load the cloud servers");
            }
            return new CloudSettings { Connections = new List<ConnectionInfo>() };
        }

        private void SaveCloudSettings()
        {
            // Only addresses are saved; the ApiUrl set in TryConnect is asked for again at each
            // sign-in.
            var settings = new CloudSettings { Connections = Servers.Select(s => new ConnectionInfo { ServerUrl = s }).ToList() };
            using (var key = Registry.CurrentUser.CreateSubKey(LorvarelSettings.RootKeyPath))
                key.SetValue(CloudSettingsValueName, JsonConverterHelper.Serialize(settings));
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
                // The synchronous call (the task-based one fails under Mono).
                var aliveService = _wcfServicesFactory.CreateAliveServiceClient(server.ServerUrl);
                // Task.Run keeps the blocking call off the calling thread. The returned ApiUrl is
                // stored on the provider's active connection object.
                var connectionInfo = await Task.Run(() => aliveService.GetConnectionInfo());
                server.ApiUrl = connectionInfo.ApiUrl;
                _wcfServicesFactory.SetRemoteAddress(server.ServerUrl);
                _credentials.Init(email, password);
                _cloudDataStore.InitWebApiBaseAddress(server.ApiUrl);
                _cloudDataStore.InitWebApiFiberizerAgent("Fiberizer Desktop Plus " + AssemblyHelper.GetCurrentVersion());
                // IsConnected turns true only after the projects load, so a failure there also
                // counts as a failed sign-in.
                await IoC.Get<ShellViewModel>().LoadCloudProjects();
                IsConnected = true;
            }
            catch (Exception ex)
            {
                _applicationLogger.Error(ex, "Cannot connect to the cloud server {@server}", server.ServerUrl);
                // Any step's exception ends here. The credentials are dropped, but the catch does
                // not undo the addresses already given to the WCF factory and data store.
                _credentials.Reset();
                IsConnected = false;
            }
        }
    }
}
