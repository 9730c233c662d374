/*
 * Subscribes the WPF client to server push messages over an ASP.NET SignalR connection and
 * forwards each message to the view model or operations object that owns that kind of data. The
 * constructor only stores these collaborators. InitBaseAddress must run before Connect, because
 * Connect builds the HubConnection from the stored address. Connect registers handlers on eight
 * hub proxies, starts the connection and returns its id. Every handler passes its work to
 * App.Current.DispatcherBeginInvoke instead of calling the target directly from the SignalR
 * callback. Disconnect stops and clears the connection held in _hubConnection.
 */
using FiberizerApi.Shared.Models;
using FiberizerWeb.ServiceClients.WebApi;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.UIOps;
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FiberizerWeb.Models.Signalr
{
    public class WebApiHubs
    {
        /// <summary>
        /// Controls whether Connect adds an Authorization header: BasicAuthHeader is sent only when
        /// AuthByCoockie is false.
        /// </summary>
        private readonly WebApiClientCredentials _credentials;
        private readonly CollectionsPanelViewModel _collectionsPanel;
        private readonly FilesPanelViewModel _filesPanel;
        private readonly ShellViewModel _shell;
        private readonly RtuStatusReceiver _rtuStatusReceiver;
        private readonly RouteOperations _routeOps;
        private readonly CollectionOperations _collectionOps;
        private readonly OtdrRtuOperations _otdrRtuOps;
        /// <summary>
        /// Null until InitBaseAddress runs, and passed unchanged to HubConnection as its URL.
        /// </summary>
        private string _baseAddress;
        /// <summary>
        /// Null before the first Connect and after Disconnect; each Connect call assigns a new
        /// connection here.
        /// </summary>
        private HubConnection _hubConnection;

        public WebApiHubs(CollectionsPanelViewModel collectionsPanel, FilesPanelViewModel filesPanel,
            ShellViewModel shell, RtuStatusReceiver rtuStatusReceiver, RouteOperations routeOps,
            CollectionOperations collectionOps, OtdrRtuOperations otdrRtuOps, WebApiClientCredentials credentials)
        {
            _collectionsPanel = collectionsPanel;
            _filesPanel = filesPanel;
            _shell = shell;
            _rtuStatusReceiver = rtuStatusReceiver;
            _routeOps = routeOps;
            _collectionOps = collectionOps;
            _otdrRtuOps = otdrRtuOps;
            _credentials = credentials;
        }

        public void InitBaseAddress(string baseAddress)
        {
            _baseAddress = baseAddress;
        }

        public void Disconnect()
        {
            // The null check makes a call before Connect, or a second call in a row, do nothing.
            if (this._hubConnection != null)
            {
                // A zero timeout gives Stop no time to wait for a graceful close. Clearing the
                // field lets the next Connect build a new connection.
                this._hubConnection.Stop(TimeSpan.FromSeconds(0));
                this._hubConnection = null;
            }
        }

        /// <summary>
        /// Builds a connection scoped to one project, wires all handlers, starts it and returns the
        /// connection id, which is only available once Start has completed.
        /// </summary>
        public async Task<string> Connect(Guid currentProjectId)
        {
            // These pairs go to the server as query-string values. basicAuthHeader is "false" here
            // whichever credential mode is in use.
            var queryString = new Dictionary<string, string>
            {
                { "projectId", currentProjectId.ToString() },
                { "basicAuthHeader", "false" }
            };
            this._hubConnection = new HubConnection(this._baseAddress, queryString);

            // With cookie authentication no header is added. Otherwise the stored basic-auth value
            // is sent with this connection's requests.
            if (!_credentials.AuthByCoockie)
            {
                this._hubConnection.Headers.Add("Authorization", _credentials.BasicAuthHeader);
            }

            // Proxies and their handlers have to be created before Start, because the SignalR
            // client does not accept new hub proxies on a started connection.
            var myCollectionsHub = this._hubConnection.CreateHubProxy("CollectionsHub");

            // Each On<T> call names a server method and deserializes its argument to T. The
            // handler is invoked on a SignalR thread, so the view-model call is handed to
            // DispatcherBeginInvoke rather than run inline.
            myCollectionsHub.On<Guid>("OnDeleteCollection", (collectionId) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._collectionOps.OnDeleteCollection(collectionId));
            });

            myCollectionsHub.On<ApiCollection>("OnAddCollection", (apiCollection) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._collectionOps.OnAddCollection(apiCollection, false));
            });

            myCollectionsHub.On<ApiCollection>("OnUpdateCollection", (apiCollection) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._collectionOps.OnUpdateCollection(apiCollection));
            });

            var myCopyHub = this._hubConnection.CreateHubProxy("CopyHub");
            myCopyHub.On<ApiCopyResult>("OnCopy", (copyResult) =>
            {
                App.Current.DispatcherBeginInvoke(() =>
                {
                    // A copy result without collections is ignored instead of being passed on.
                    if (copyResult.Collections != null)
                    {
                        this._collectionOps.OnAddCollections(copyResult.Collections);
                    }
                });
            });

            myCopyHub.On<CopyingProgressArgs>("OnCopyProgress", (e) =>
            {
                // Copy progress updates the shell's busy indicator, not a collection.
                App.Current.DispatcherBeginInvoke(() => this._shell.BusyIndicator.ReportCopyingProgress(e));
            });

            var myReportsHub = this._hubConnection.CreateHubProxy("ReportsHub");
            myReportsHub.On<List<Guid>>("OnDeleteReports", (reportIds) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._collectionsPanel.OnDeleteReports(reportIds));
            });

            myReportsHub.On<ApiReport>("OnAddReport", (apiReport) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._collectionsPanel.OnAddReport(apiReport));
            });

            myReportsHub.On<ApiReport>("OnUpdateReport", (apiReport) =>
            {
                // Only the id and name of the updated report are used; the rest of the update is
                // dropped, so the panel treats it as a rename.
                App.Current.DispatcherBeginInvoke(() => this._collectionsPanel.OnRenameReport(apiReport.Id, apiReport.Name));
            });

            var myFilesHub = this._hubConnection.CreateHubProxy("FilesHub");
            myFilesHub.On<List<Guid>>("OnDeleteFiles", (fileIds) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._filesPanel.OnDeleteFiles(fileIds, false));
            });

            myFilesHub.On<ApiFile>("OnUpdateFile", (apiFile) =>
            {
                // As with reports, a file update is applied only as a rename by id.
                App.Current.DispatcherBeginInvoke(() => this._filesPanel.OnRenameFile(apiFile.Id, apiFile.Name));
            });

            var myProjecsHub = this._hubConnection.CreateHubProxy("ProjectsHub");

            myProjecsHub.On<Guid>("OnDeleteProject", (projectId) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._shell.OnDeleteProject(projectId));
            });

            myProjecsHub.On<Guid>("OnResetProject", (projectId) =>
            {
                // A reset is signalled by project id alone, with no project data attached.
                App.Current.DispatcherBeginInvoke(() => this._shell.OnResetProject(projectId));
            });

            myProjecsHub.On<ApiProject>("OnAddProject", (apiProject) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._shell.OnAddProject(apiProject));
            });

            myProjecsHub.On<ApiProject>("OnUpdateProject", (apiProject) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._shell.OnRenameProject(apiProject.Id, apiProject.Name));
            });

            // Two-argument handler: the server sends the project id and the member as separate
            // arguments, in that order.
            myProjecsHub.On<Guid,ApiProjectTeamMember>("OnAddTeamMember", (projectId, teamMember) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._shell.OnAddTeamMember(projectId, teamMember));
            });

            myProjecsHub.On<Guid, string>("OnDeleteTeamMember", (projectId, userName) =>
            {
                // A removed team member is identified only by user name and is handled as that
                // user leaving the project.
                App.Current.DispatcherBeginInvoke(() => this._shell.OnLeaveUser(projectId, userName));
            });

            var otdrHub = this._hubConnection.CreateHubProxy("OtdrsHub");
            otdrHub.On<List<Guid>>("OnDeleteOtdrs", (otdrIds) =>
            {
                // OTDR changes and RTU add or delete messages from RtusHub all go to the same
                // operations object.
                App.Current.DispatcherBeginInvoke(() => this._otdrRtuOps.OnDeleteOtdrs(otdrIds));
            });

            otdrHub.On<ApiOtdr>("OnAddOtdr", (apiOtdr) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._otdrRtuOps.OnAddOtdr(apiOtdr, false));
            });

            var routesHub = this._hubConnection.CreateHubProxy("RoutesHub");
            routesHub.On<ApiRoute>("OnAddRoute", (apiRoute) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._routeOps.OnAddRoute(apiRoute));
            });

            routesHub.On<ApiRtuRouteConnection>("OnAddRtuRouteConnection", (apiRtuRouteConn) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._routeOps.OnAddRtuRouteConnection(apiRtuRouteConn));
            });

            routesHub.On<Guid>("OnDeleteRtuRouteConnection", (routeId) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._routeOps.OnDeleteRtuRouteConnection(routeId));
            });

            routesHub.On<ApiRoute>("OnUpdateRoute", (apiRoute) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._routeOps.OnUpdateRoute(apiRoute));
            });

            routesHub.On<ApiRouteCollection>("OnAddRouteCollection", (apiRouteCollection) =>
            {
                // Route collections are handled by the route operations object, not by the
                // collection operations used for CollectionsHub.
                App.Current.DispatcherBeginInvoke(() => this._routeOps.OnAddRouteColllection(apiRouteCollection));
            });

            routesHub.On<ApiRouteCollection>("OnUpdateRouteCollection", (apiRouteCollection) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._routeOps.OnUpdateRouteCollection(apiRouteCollection));
            });

            routesHub.On<List<Guid>>("OnDeleteRouteCollections", (routeCollectionIds) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._routeOps.OnDeleteRouteCollections(routeCollectionIds));
            });

            routesHub.On<List<Guid>>("OnDeleteRoutes", (routeIds) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._routeOps.OnDeleteRoutes(routeIds));
            });

            var rtusHub = this._hubConnection.CreateHubProxy("RtusHub");
            rtusHub.On<ApiRtuStatus>("OnSetRtuStatus", (rtuStatus) =>
            {
                // RTU status changes go to the dedicated status receiver rather than to the
                // operations objects.
                App.Current.DispatcherBeginInvoke(() => this._rtuStatusReceiver.OnSetRtuStatus(rtuStatus));
            });

            rtusHub.On<List<Guid>>("OnDeleteRtus", (rtuIds) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._otdrRtuOps.OnDeleteRtus(rtuIds));
            });

            rtusHub.On<ApiRtu>("OnAddRtu", (apiRtu) =>
            {
                App.Current.DispatcherBeginInvoke(() => this._otdrRtuOps.OnAddRtu(apiRtu, false));
            });

            // If Start fails, the exception reaches the caller, no id is returned, and
            // _hubConnection still holds the unstarted connection.
            await this._hubConnection.Start();

            return this._hubConnection.ConnectionId;
        }
    }
}
