/*
 * Manages one SignalR hub connection per subclass. InitializeAsync builds a connection to the hubs
 * path of the configured server, attaches credentials, creates a proxy for HubName, lets the
 * subclass set up that proxy, and then starts the connection. When already connected, it rebuilds
 * only if the subclass reports changed settings, and it disposes the old connection first. HubName
 * must be set before initialization.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using FiberizerWeb.ServiceClients.WebApi;
using Microsoft.AspNet.SignalR.Client;

namespace FiberizerWeb.Infrastructure
{
	public abstract class FiberizerWebSiteHubBase
	{
		private HubConnection _connection;

		protected abstract bool SettingsChanged();
		protected abstract void OnInitialize();

		/// <summary>
		/// True only while connected, so a connection that dropped or never started is rebuilt on
		/// the next InitializeAsync.
		/// </summary>
		public bool IsInitialized => _connection != null && _connection.State == ConnectionState.Connected;

		public IHubProxy HubProxy { get; private set; }

		public async Task StartAsync()
		{
			// No server address: not started; the proxy's calls fail as the client fails them when not connected.
			if (IoC.Get<FiberizerCloudServerProvider>().SharesBaseAddress != null)
				await _connection.Start();
		}

		public string HubName { get; protected set; }

		public async Task InitializeAsync()
		{
			if (!IsInitialized)
			{
				await InitializeStartAsync();
			}
			else if (SettingsChanged())
			{
				await UnitializeAsync();
				await InitializeStartAsync();
			}
		}

		/// <summary>
		/// OnInitialize runs after the proxy exists and before Start, so subclass handlers are
		/// registered before any message can arrive.
		/// </summary>
		private async Task InitializeStartAsync()
		{
			Initialize();
			OnInitialize();
			await StartAsync();
		}

		private void InitConnection()
		{
			var serverUri = IoC.Get<FiberizerCloudServerProvider>().SharesBaseAddress;
			// Keeps the scheme, host and port of the base address and replaces its whole path with
			// /signalr/hubs/.
			var url = serverUri == null ? "/" : new UriBuilder(serverUri) { Path = "/signalr/hubs/" }.Uri.ToString();
			_connection = new HubConnection(url);
		}

		protected void Initialize()
		{
			InitConnection();
			var creds = IoC.Get<WebApiClientCredentials>();
			if (!creds.AuthByCoockie)
				_connection.Headers.Add("Authorization", creds.BasicAuthHeader);
			_connection.Closed += OnConnectionClosed;
			_connection.Error += OnConnectionError;
			_connection.Reconnected += OnConnectionReconnected;

			HubProxy = _connection.CreateHubProxy(HubName);
		}

		private static void OnConnectionReconnected()
		{
		}

		private static void OnConnectionError(Exception ex)
		{
		}

		private static void OnConnectionClosed()
		{
		}

		protected async Task UnitializeAsync()
		{
			// Handlers are detached before Dispose. The work runs on a dedicated long-running
			// thread, so the caller awaits instead of blocking while the connection shuts down.
			await Task.Factory.StartNew(() =>
				{
					_connection.Closed -= OnConnectionClosed;
					_connection.Error -= OnConnectionError;
					_connection.Reconnected -= OnConnectionReconnected;
					_connection.Dispose();
				}, TaskCreationOptions.LongRunning);
		}
	}
}
