/*
 * Wraps a versioned REST service behind typed async calls: most public methods build a relative
 * path and query, serialize any body to JSON, and pass both to one of the private Call*Service
 * helpers. Those helpers turn the path into a full URI through BuildUriStr, which appends the base
 * address, version, project id, connection id, envelope flag and user agent, so the Set* methods
 * should run before any request. JSON replies are read as envelopes that carry a status code:
 * VerifyStatusCode throws WebApiStatusCodeException when the code differs from the expected one,
 * and DeserializeJson unwraps headers and body. File bytes travel through a base64-style WebClient
 * encoding with gzip, and LoadProjectBatch packs several GETs into one batch post whose replies
 * are read back by position.
 */
using FiberizerWeb.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using FiberizerApi.DAL.Models.FileType;
using FiberizerApi.Shared.Batch;
using FiberizerApi.Shared.Models;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerShared.Filter;
using FiberizerShared.ReportGenerator;
using FiberizerWeb.ViewModels;
using FiberizerWeb.ViewModels.Api;
using FiberizerWeb.ViewModels.Dialogs;
using Fiberizer.Dal.Models;
using Fiberizer.Common;
using Newtonsoft.Json.Linq;
using Brasazo.PortableGeometry;

namespace FiberizerWeb.ServiceClients.WebApi
{
    public class WebApiClient
    {
        /// <summary>
        /// Typed shape of an enveloped reply (requested with envelope=true): Body holds the
        /// deserialized payload, and Headers carries values such as X-Total-Count, which the paged
        /// file queries read.
        /// </summary>
        public class ResponseEnvelope<T>
        {
            public Dictionary<string, string> Headers { get; set; }
            public T Body { get; set; }
        }

        /// <summary>
        /// Receives each built URL and each POST body at debug level.
        /// </summary>
        private readonly Fiberizer.Common.IApplicationLogger _applicationLogger;
        private const string Version = "v1";
        private string _baseAddress;
        private string _fiberizerUserAgent;
        /// <summary>
        /// When set, it is appended as projectId to every URL built by BuildUriStr, including the
        /// URLs inside batch requests.
        /// </summary>
        private Guid? _projectId;
        /// <summary>
        /// When non-empty, it is appended as connectionid to every built URL.
        /// </summary>
        private string _connectionId;
        /// <summary>
        /// Resolved from the Caliburn.Micro IoC container when the client is constructed. It
        /// decides between cookie and basic authentication in CreateClient, and its Email
        /// identifies the current user in SetMeProperty.
        /// </summary>
        private readonly WebApiClientCredentials _credentials = IoC.Get<WebApiClientCredentials>();
        private readonly WebApiSerializer _serializer = new WebApiSerializer();

        public WebApiClient(Fiberizer.Common.IApplicationLogger applicationLogger)
        {
            _applicationLogger = applicationLogger;
        }

        public void SetFiberizerUserAgent(string fiberizerUserAgent)
        {
            _fiberizerUserAgent = fiberizerUserAgent;
        }

        public void SetBaseAddress(string baseAddress)
        {
            _baseAddress = baseAddress;
        }

        /// <summary>
        /// Both values are read on every later URL build, so changing them switches the scope of
        /// all following requests. A null projectId or an empty connectionId leaves that parameter
        /// out.
        /// </summary>
        public void SetProjectId(Guid? projectId, string connectionId)
        {
            _projectId = projectId;
            _connectionId = connectionId;
        }

        #region Projects
        public async Task<List<ApiProject>> GetProjects()
        {
            return (await CallGetService<List<ApiProject>>("projects")).Body;
        }

        public async Task<ApiProject> AddProject(string name)
        {
            string jsonStr = GetNameJson(name);
            // The create call expects 201 Created; any other envelope code throws
            // WebApiStatusCodeException from VerifyStatusCode.
            return (await CallPostService<ApiProject>("projects", jsonStr, HttpStatusCode.Created)).Body;
        }

        public async Task<ApiShareLink> GetShare(Guid id, bool isCollection)
        {
            // The flag only selects the share type; the same id is posted either way.
            var link = new ApiShareLink { Id = id, Type = isCollection ? ApiLinkToShareType.Collection : ApiLinkToShareType.Project };
            string jsonStr = SerializeToJson(link);
            return (await CallPostService<ApiShareLink>("shares", jsonStr, HttpStatusCode.Created)).Body;
        }

        public async Task DeleteProject(Guid projectId)
        {
            await CallDeleteService(string.Format("projects/{0}", projectId));
        }

        public async Task ResetProject(Guid projectId)
        {
            // The empty string is posted as the body, and success here is 204 NoContent, so the
            // generic result is not used.
            await CallPostService<object>(string.Format("projects/{0}/reset", projectId), string.Empty, HttpStatusCode.NoContent);
        }

        public async Task RenameProject(Guid projectId, string newName)
        {
            string jsonStr = GetNameJson(newName);
            await CallPatchService(string.Format("projects/{0}", projectId), jsonStr);
        }

        public async Task<ApiProjectTeamMember> InviteUser(Guid projectId, string userName)
        {
            // The user name is escaped with Uri.EscapeDataString so characters such as '&' or '+'
            // stay inside the query value. Unlike most creates, this call expects 200 OK.
            return (await CallPostService<ApiProjectTeamMember>(string.Format("projects/{0}/invite?user={1}", projectId.ToString(), Uri.EscapeDataString(userName)), string.Empty, HttpStatusCode.OK)).Body;
        }

        public async Task LeaveUser(Guid projectId, string userName)
        {
            await CallPostService<object>(string.Format("projects/{0}/leave?user={1}", projectId.ToString(), Uri.EscapeDataString(userName)), string.Empty, HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Single throws when no team member, or more than one, matches the credentials' email. The
        /// match ignores case, so "A@x" and "a@x" count as the same user.
        /// </summary>
        public void SetMeProperty(ApiProjectViewModel projectVm)
        {
            projectVm.Me = projectVm.Team.Single(x => string.Equals(x.UserName, this._credentials.Email, StringComparison.OrdinalIgnoreCase));
        }
        #endregion

        #region Collections

        public async Task<ApiCollection> AddCollection(string name, Guid? parentTagId)
        {
            string jsonstr = GetNameParentIdJson(name, parentTagId);
            return (await CallPostService<ApiCollection>("collections", jsonstr, HttpStatusCode.Created)).Body;
        }

        public async Task<List<ApiCollection>> GetCollections(Guid? parentId)
        {
            // A missing parent is sent as the literal text "null" (collections?parentId=null)
            // rather than dropping the parameter.
            var parentstr = parentId == null ? "null" : parentId.ToString();
            return (await CallGetService<List<ApiCollection>>(string.Format("collections?parentId={0}", parentstr))).Body;
        }

        public async Task RenameCollection(Guid collectionId, string name)
        {
            string jsonstr = GetNameJson(name);
            await CallPatchService(string.Format("collections/{0}", collectionId), jsonstr);
        }

        public async Task MoveCollection(Guid collectionId, Guid? parentId, string newName)
        {
            // A null newName sends only parentId, so the collection keeps its name. Otherwise name
            // and parentId are patched together.
            string jsonstr = newName == null ? GetParentIdJson(parentId) : GetNameParentIdJson(newName, parentId);
            await CallPatchService(string.Format("collections/{0}", collectionId), jsonstr);
        }

        public async Task DeleteCollection(Guid collectionId)
        {
            await CallDeleteService(string.Format("collections/{0}", collectionId));
        }

        public async Task<ApiCollection> GetCollection(Guid collectionId, bool includeChildrenTree = false)
        {
            string url = string.Format("collections/{0}", collectionId);
            if (includeChildrenTree)
            {
                url += "?include=tree";
            }
            return (await CallGetService<ApiCollection>(url)).Body;
        }
        #endregion

        #region Files And Reports

        public async Task<List<ApiReport>> GetReports()
        {
            return (await CallGetService<List<ApiReport>>("reports")).Body;
        }

        public async Task<ApiReport> AddReports(UploadFileModel uploadModel)
        {
            // The upload model holds zipped data, which is unzipped here; CallUploadService then
            // gzips it again for the transfer.
            return (await CallUploadService<ApiReport>("reports", uploadModel.Name + uploadModel.Extension, ZipUtility.Unzip(uploadModel.ZippedData))).Body;
        }

        /// <summary>
        /// Adds new user file. If <paramref name="collectionId" /> is set to <c>null</c> file is created at root.
        /// </summary>
        /// <param name="collectionId">The collection id.</param>
        /// <param name="uploadModel">The uploaded file.</param>
        /// <returns>Added file.</returns>
        public async Task<ApiFile> AddFile(Guid? collectionId, UploadFileModel uploadModel)
        {
            var modeStr = "regular";
            // With a collection id the query becomes files?mode=regular&collectionId={id}; without
            // one the file goes to the root.
            var relativePath = collectionId.HasValue ? $"files?mode={modeStr}&collectionId={collectionId}" : $"files?mode={modeStr}";
            return (await CallUploadService<ApiFile>(
                relativePath, uploadModel.Name + uploadModel.Extension, ZipUtility.Unzip(uploadModel.ZippedData))).Body;
        }

        public async Task RenameReport(Guid reportId, string newName)
        {
            string jsonstr = GetNameJson(newName);
            await CallPatchService(string.Format("reports/{0}", reportId), jsonstr);
        }

        public async Task DeleteReports(List<Guid> reportIds)
        {
            string jsonstr = SerializeToJson(reportIds);
            await CallPostService<object>("reports/delete", jsonstr, HttpStatusCode.NoContent);
        }

        public async Task<ApiReportSettings> GetReportSettings(Guid reportId)
        {
            return (await CallGetService<ApiReportSettings>(string.Format("reports/{0}/settings", reportId))).Body;
        }

        public async Task<ApiFile> CreateReport(Guid? collectionId, string name, ReportMedia media,
            List<GenerateReportPart> parts, int distanceUnit, string locale)
        {
            string jsonstr = GetReportJson(collectionId, name, media, parts, distanceUnit, locale);
            return (await CallPostService<ApiFile>("reports/create", jsonstr, HttpStatusCode.Created)).Body;
        }

        public async Task DeleteFiles(List<Guid> fileIds)
        {
            string demand = SerializeToJson(fileIds);
            await CallPostService<object>("files/delete", demand, HttpStatusCode.NoContent);
        }

        public async Task RenameFile(Guid fileId, string name)
        {
            string jsonr = GetNameJson(name);
            await CallPatchService(string.Format("files/{0}", fileId), jsonr);
        }

        public async Task<ApiFile> GetFile(Guid fileId, bool includeRelations = false, bool includeCollection = false, bool includeForeign = false)
        {
            // Each enabled flag adds one include token in fixed order. For example,
            // includeRelations and includeForeign give files/{id}?include=relations,foreign. With
            // no flags the path stays files/{id}.
            var maybeRelations = string.Format("files/{0}", fileId);
            var toInclude = new List<string>();
            if (includeRelations)
                toInclude.Add("relations");
            if (includeCollection)
                toInclude.Add("collection");
            if (includeForeign)
                toInclude.Add("foreign");
            if (toInclude.Any())
                maybeRelations = string.Format("{0}?include={1}", maybeRelations, string.Join(",", toInclude));

            return (await CallGetService<ApiFile>(maybeRelations)).Body;
        }

        public async Task<byte[]> GetFileBody(Guid fileId)
        {
            var url = string.Format("files/{0}/data", fileId);
            // Goes through the binary path, which returns raw bytes (gunzipped if needed) instead
            // of a JSON envelope body.
            return await CallGetServiceBinary<byte[]>(url);
        }

        public async Task<byte[]> GetSorFileBody(Guid fileId, bool filter = false, bool analyze = false)
        {
            // string.Format writes the booleans as "True"/"False". For example, filter=true and
            // analyze=false give files/{id}/data?filter=True&analyze=False.
            var url = string.Format("files/{0}/data?filter={1}&analyze={2}", fileId, filter, analyze);
            return await CallGetServiceBinary<byte[]>(url);
        }

        public async Task<List<ApiFile>> GetSelectedFiles(List<Guid> fileIds, bool includeCollection)
        {
            // The id list travels as a JSON body. Because a body is present, CallGetFilesService
            // uploads it instead of doing a plain download.
            string jsonstr = SerializeToJson(fileIds);
            const string query = "extra/selectedfiles";
            string url = query;
            if (includeCollection)
            {
                url += "?include=collection";
            }
            return (await CallGetFilesService(null, url, jsonstr)).Body;
        }

        /// <summary>
        /// Builds the types and sort query parts. For example, an OrderString of "name,
        /// lastModified desc" is split on commas and trimmed. "name" becomes "+name". "lastModified
        /// desc" loses " desc", is renamed to lastModifiedDate, and gets "-". The result is
        /// sort=+name,-lastModifiedDate, prefixed by "types=...&amp;" when a non-empty type filter
        /// exists.
        /// </summary>
        private string EncodeFileQuerySettings(FileQuerySettings querySettings)
        {
            // An empty string here means no type filter. The caller drops empty parts, so no stray
            // '&' is produced.
            var typesStr = querySettings.TypeFilter != null && !querySettings.TypeFilter.IsEmpty()
                ? $"types={string.Join(",", querySettings.TypeFilter.SetFileTypes.Select(t => t.ToTypeString()))}"
                : string.Empty;
            if (!string.IsNullOrEmpty(querySettings.OrderString))
            {
                IEnumerable<string> list = querySettings.OrderString.Split(',')
                    .Select((p => p.Trim()))
                    .Select((Func<string, string>)(p =>
                    {
                        var orderByStrippedParameter = p.Replace(" desc", string.Empty);
                        var parameter = orderByStrippedParameter.Equals("lastModified", StringComparison.OrdinalIgnoreCase)
                            ? "lastModifiedDate"
                            : orderByStrippedParameter;
                        // The sign comes from the trimmed token's ending, while the name comes
                        // from removing " desc", so "x desc" maps to "-x".
                        if (!p.EndsWith("desc"))
                            return $"+{parameter}";
                        return $"-{parameter}";
                    }));
                var sortStr = $"sort={string.Join(",", list)}";
                return string.IsNullOrEmpty(typesStr) ? sortStr : typesStr + "&" + sortStr;
            }
            return typesStr;
        }

        /// <summary>
        /// Produces the shared query tail for paged file lists. For example, page 2 and pageSize 50
        /// with no sort or type settings give
        /// include=relations,foreign,uiparameters,location&amp;page=2&amp;pageSize=50. The Where
        /// filter removes the empty settings part.
        /// </summary>
        private string GetFilesQueryIncludeAndPaging(GetFilesInfo info, FileQuerySettings querySettings)
        {
            var parameters = new[]
            {
                "include=relations,foreign,uiparameters,location",
                string.Format("page={0}", info.Page),
                string.Format("pageSize={0}", info.PageSize),
                EncodeFileQuerySettings(querySettings)}.Where(x => !string.IsNullOrEmpty(x)).ToArray();
            return string.Join("&", parameters);
        }

        /// <summary>
        /// Each Get*Files method below returns a pair: Item1 is the server's total match count from
        /// the X-Total-Count header, and Item2 is the current page of files.
        /// </summary>
        public async Task<Tuple<int, List<ApiFile>>> GetAllFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            var queryString = string.Format("files?{0}", GetFilesQueryIncludeAndPaging(info, querySettings));
            return await CallGetFilesWithTotalCountService(info.Ct, queryString);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetRootFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            var otherParameters = GetFilesQueryIncludeAndPaging(info, querySettings);
            // collectionId=null asks for files that sit at the root rather than in any collection.
            var queryString = $"files?{otherParameters}&collectionId=null";
            return await CallGetFilesWithTotalCountService(info.Ct, queryString);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetReportFiles(Guid reportId, GetFilesInfo info, FileQuerySettings querySettings)
        {
            var queryString = string.Format("files?{0}&reportId={1}", GetFilesQueryIncludeAndPaging(info, querySettings), reportId);
            return await CallGetFilesWithTotalCountService(info.Ct, queryString);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetRootRouteFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            var queryString = string.Format("files?{0}&rootRoute=true", GetFilesQueryIncludeAndPaging(info, querySettings));
            return await CallGetFilesWithTotalCountService(info.Ct, queryString);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetRouteFiles(Guid routeId, GetFilesInfo info, FileQuerySettings querySettings)
        {
            var queryString = string.Format("files?{0}&routeId={1}", GetFilesQueryIncludeAndPaging(info, querySettings), routeId);
            return await CallGetFilesWithTotalCountService(info.Ct, queryString);
        }

        public async Task<Guid[]> OrderFileIds(Guid[] fileIds, FileQuerySettings querySettings)
        {
            var queryStr = EncodeFileQuerySettings(querySettings);

            // The query string is added only when sort or type settings exist, so an empty result
            // leaves a bare files/orderfileids path.
            var url = BuildUri(string.IsNullOrEmpty(queryStr) ? "files/orderfileids"
                                                              : $"files/orderfileids?{queryStr}", true);
            var wc = CreateClient();
            var body = SerializeToJson(fileIds);
            wc.JsonContentType();
            // UploadStringTaskAsync posts the JSON id array. The reply must carry 200 OK before
            // the reordered ids are read from its body.
            var json = await wc.UploadStringTaskAsync(url, body);
            VerifyStatusCode(json, HttpStatusCode.OK);
            return DeserializeJson<Guid[]>(json).Body;
        }

        public async Task<Tuple<int, List<ApiFile>>> GetReportFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            // The fixed types=pdf,xlsx is appended after the shared tail, which may already carry
            // its own types part from the query settings.
            var queryString = string.Format("files?{0}&types=pdf,xlsx", GetFilesQueryIncludeAndPaging(info, querySettings));
            return await CallGetFilesWithTotalCountService(info.Ct, queryString);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetCollectionFiles(Guid collectionId, GetFilesInfo info, FileQuerySettings querySettings)
        {
            var queryString = string.Format("files?{0}&collectionId={1}", GetFilesQueryIncludeAndPaging(info, querySettings), collectionId);
            return await CallGetFilesWithTotalCountService(info.Ct, queryString);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetProtoCableFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            var queryString = $"extra/protocablefiles?{GetFilesQueryIncludeAndPaging(info, querySettings)}";
            return await CallGetFilesWithTotalCountService(info.Ct, queryString);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetProtoCableFiles(Guid protoCableId, GetFilesInfo info, FileQuerySettings querySettings)
        {
            var queryString = $"extra/protocablefiles?{GetFilesQueryIncludeAndPaging(info, querySettings)}&protoCableId={protoCableId}";
            return await CallGetFilesWithTotalCountService(info.Ct, queryString);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetOtdrFiles(string opticalModuleSerialNumber, string otdrMainframeId, GetFilesInfo info, FileQuerySettings querySettings)
        {
            var queryString = $"extra/otdrfiles?{GetFilesQueryIncludeAndPaging(info, querySettings)}&opticalModuleSerialNumber={opticalModuleSerialNumber}&otdrMainframeId={otdrMainframeId}";
            return await CallGetFilesWithTotalCountService(info.Ct, queryString);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetOtdrFiles(GetFilesInfo info, FileQuerySettings querySettings)
        {
            var queryString = $"extra/otdrfiles?{GetFilesQueryIncludeAndPaging(info, querySettings)}";
            return await CallGetFilesWithTotalCountService(info.Ct, queryString);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetFilterFiles(FilterParameters filter, GetFilesInfo info, FileQuerySettings querySettings)
        {
            // The filter goes as an XML string in the request body, so this query is sent as an
            // upload rather than a plain GET download.
            var xmlFilter = filter.ToXmlString();
            var types = string.Empty;
            if (filter.FileTypeFilters != null &&
                filter.FileTypeFilters.Count > 0)
            {
                // File types are joined with ", " and appended as a separate types parameter after
                // the shared paging tail.
                var s = string.Join(", ", filter.FileTypeFilters.Select(x => x.ToTypeString()));
                types = $"&types={s}";
            }
            var queryString = $"extra/filterfiles?{GetFilesQueryIncludeAndPaging(info, querySettings)}{types}";
            return await CallGetFilesWithTotalCountService(info.Ct, queryString, xmlFilter);
        }

        public async Task<Tuple<int, List<ApiFile>>> GetCableInstanceFiles(string filter, bool includeCables, bool includeModules, GetFilesInfo info, FileQuerySettings querySettings)
        {
            // Wrapping the filter in double quotes sends it as a JSON string literal in the body.
            // Only page and pageSize come from info here.
            var xmlFilter = "\"" + filter + "\"";
            var queryString = $"extra/cableinstancefiles?includecables={includeCables}" +
                $"&includemodules={includeModules}&page={info.Page}&pageSize={info.PageSize}";

            return await CallGetFilesWithTotalCountService(info.Ct, queryString, xmlFilter);
        }
        #endregion

        #region Network

        public async Task DeleteNetRoutes(List<Guid> routeIds)
        {
            string jsonstr = SerializeToJson(routeIds);
            await CallPostService<object>("network/routes/delete", jsonstr, HttpStatusCode.NoContent);
        }

        public async Task<ApiNetRoute> AddNetRoute(ApiNetRoute apiNetRoute)
        {
            string jsonstr = GetNetRouteJson(apiNetRoute);
            return (await CallPostService<ApiNetRoute>("network/routes", jsonstr, HttpStatusCode.Created)).Body;
        }

        public async Task UpdateNetRoute(ApiNetRoute apiNetRoute)
        {
            string jsonstr = GetNetRouteJson(apiNetRoute);
            await CallPatchService(string.Format("network/routes/{0}", apiNetRoute.Id), jsonstr);
        }

        private string GetNetRouteJson(ApiNetRoute apiNetRoute)
        {
            // Only name, path and locations are sent. The route id travels in the URL on update
            // and is not part of the body.
            dynamic container = new ExpandoObject();
            container.name = apiNetRoute.Name;
            container.path = apiNetRoute.Path;
            container.locations = apiNetRoute.Locations;
            return SerializeToJson(container);
        }


        #endregion

        #region Routes

        public async Task<ApiRouteCollection> AddRouteCollection(string name, Guid? parentId)
        {
            string jsonStr = GetNameParentIdJson(name, parentId);
            return (await CallPostService<ApiRouteCollection>("routes/collections", jsonStr, HttpStatusCode.Created)).Body;
        }

        public async Task<List<ApiRoute>> GetRoutes()
        {
            return (await CallGetService<List<ApiRoute>>("routes")).Body;
        }

        public async Task<ApiRouteCollectionRoot> GetRouteCollectionsTree()
        {
            return (await CallGetService<ApiRouteCollectionRoot>("routes/collections")).Body;
        }

        public async Task DeleteRouteCollection(Guid collectionId)
        {
            await CallDeleteService(string.Format("routes/collections/{0}", collectionId));
        }

        public async Task DeleteRoute(Guid routeId)
        {
            await CallDeleteService(string.Format("routes/{0}", routeId));
        }

        public async Task DeleteRtuRouteConnection(Guid routeId)
        {
            await CallDeleteService(string.Format("routes/{0}/connection", routeId));
        }

        public async Task RenameRouteCollection(Guid collectionId, string name)
        {
            string jsonstr = GetNameJson(name);
            await CallPatchService(string.Format("routes/collections/{0}", collectionId), jsonstr);
        }

        public async Task<ApiRoute> AddRoute(ApiRoute routeToAdd, Guid? parentId)
        {
            string url = "routes";
            // Without a parent the route is posted to plain routes; with one, collectionId is
            // added to the query.
            if (parentId != null)
                url = string.Format("{0}?collectionId={1}", url, parentId.Value);
            return (await CallPostService<ApiRoute>(url, SerializeToJson(routeToAdd), HttpStatusCode.Created)).Body;
        }

        public async Task<ApiRtuRouteConnection> AddRtuRouteConnection(Guid routeId, ApiRtuRouteConnection connection)
        {
            var url = string.Format("routes/{0}/connection", routeId);
            return (await CallPostService<ApiRtuRouteConnection>(url, SerializeToJson(connection), HttpStatusCode.Created)).Body;
        }

        public async Task UpdateRoute(ApiRoute apiRoute)
        {
            await CallPatchService(string.Format("routes/{0}", apiRoute.Id), SerializeToJson(apiRoute));
        }

        public async Task UpdateRtuRouteConnection(ApiRtuRouteConnection conn)
        {
            await CallPatchService(string.Format("routes/{0}/connection", conn.RouteId), SerializeToJson(conn));
        }
        #endregion

        #region FiberTypes
        public async Task<ApiFiberType> AddFiberType(ApiFiberType fiberType)
        {
            string jsonStr = GetFiberTypeJson(fiberType);
            return (await CallPostService<ApiFiberType>("network/fiberTypes", jsonStr, HttpStatusCode.Created)).Body;
        }

        public async Task DeleteFiberTypes(List<Guid> fiberTypesId)
        {
            string jsonstr = SerializeToJson(fiberTypesId);
            await CallPostService<object>("network/fiberTypes/delete", jsonstr, HttpStatusCode.NoContent);
        }

        public async Task UpdateFiberType(ApiFiberType fiberType)
        {
            string jsonStr = GetFiberTypeJson(fiberType, true);
            // Updates use PUT with the full object, id included, while creates post the same shape
            // without the id.
            await CallPutService(string.Format("network/fiberTypes/{0}", fiberType.Id), jsonStr);
        }

        /// <summary>
        /// includeId adds an "Id" member ahead of name and parameters; it is true only for the PUT
        /// in UpdateFiberType.
        /// </summary>
        private string GetFiberTypeJson(ApiFiberType fiberType, bool includeId = false)
        {
            dynamic container = new ExpandoObject();
            if (includeId)
                container.Id = fiberType.Id;
            container.name = fiberType.Name;
            container.parameters = fiberType.Parameters;
            return SerializeToJson(container);
        }

        #endregion

        #region UserSettings
        public async Task<UserSettingsData> GetUserSettings()
        {
            return (await CallGetService<UserSettingsData>("settings")).Body;
        }

        public async Task SaveUserSettings(UserSettingsData userSettings)
        {
            var userJsonObj = SerializeToJson(userSettings);
            await CallPutService("settings", userJsonObj);
        }
        #endregion

        #region Otdrs and Rtus
        public async Task<ApiOtdr> AddOtdr(ApiOtdr apiOtdr)
        {
            string jsonstr = SerializeToJson(apiOtdr);
            return (await CallPostService<ApiOtdr>("otdrs", jsonstr, HttpStatusCode.Created)).Body;
        }

        public async Task<ApiRtu> AddRtu(ApiRtu apiRtu)
        {
            string jsonstr = SerializeToJson(apiRtu);
            return (await CallPostService<ApiRtu>("rtus", jsonstr, HttpStatusCode.Created)).Body;
        }

        public async Task DeleteOtdr(Guid otdrId)
        {
            await CallDeleteService(string.Format("otdrs/{0}", otdrId));
        }

        public async Task DeleteRtu(Guid rtuId)
        {
            await CallDeleteService(string.Format("rtus/{0}", rtuId));
        }

        #endregion

        #region Link Map

        /// <summary>
        /// Builds the link map.
        /// </summary>
        /// <remarks>
        /// Posts the OTDR trace ids.
        /// </remarks>
        public async Task<ApiLinkMap> BuildLinkMap(List<Guid> sorFileIds, double macrobendThreshold)
        {
            var jsonstr = GetLinkMapSettingsJson(sorFileIds, macrobendThreshold);
            // The reply must be 200 OK, not Created, before the link map is read from the envelope
            // body.
            return (await CallPostService<ApiLinkMap>("/tools/linkMap", jsonstr, HttpStatusCode.OK)).Body;
        }
        #endregion

        #region Clipboard
        public async Task<ApiCopyResult> Copy(ApiCopy copy)
        {
            return (await CallPostService<ApiCopyResult>("copy", SerializeToJson(copy), HttpStatusCode.OK)).Body;
        }
        #endregion

        #region HelperMethods

        /// <summary>
        /// Requests the service root (empty path) and reports an envelope status code. Only
        /// WebApiStatusCodeException is turned into a result; transport failures from WebClient
        /// still propagate to the caller.
        /// </summary>
        public async Task<HttpStatusCode> CheckConnection()
        {
            HttpStatusCode result;
            try
            {
                await CallGetService<object>(string.Empty);
                result = HttpStatusCode.OK;
            }
            catch (WebApiStatusCodeException ex)
            {
                result = ex.StatusCode;
            }
            return result;
        }

        /// <summary>
        /// Shared GET path: download the envelope text, require 200 OK, then deserialize headers
        /// and body into ResponseEnvelope&lt;T&gt;.
        /// </summary>
        private async Task<ResponseEnvelope<T>> CallGetService<T>(string query)
        {
            var uri = BuildUri(query);
            string result = await CreateClient().DownloadStringTaskAsync(uri);
            VerifyStatusCode(result, HttpStatusCode.OK);
            return DeserializeJson<T>(result);
        }

        // Rather don't want to mess around with old file reading/writing methods so keeping old methods and adding new.
        // Encodings might be better with way of json parsing all together and not resorting checking serialized base64 bytes.
        /// <summary>
        /// Retrieve file data.
        /// Read bytes from web directly and by using <see cref="WebClientUploaderBase64Encoding" /> encoding.
        /// Also check if file is gzip'ed. If it is unzip.
        /// </summary>
        public async Task<byte[]> CallGetServiceBinary<T>(string query)
        {
            // The uri still carries envelope=true, but a successful reply is raw data rather than
            // JSON, so status is checked only when the text looks like an encoded envelope.
            var uri = BuildUri(query);
            var client = CreateClient();
            client.Encoding = new WebClientUploaderBase64Encoding();
            client.AcceptGzipEncoding();
            var str = await client.DownloadStringTaskAsync(uri);
            byte[] bytes;
            // Only replies starting with either fixed prefix are treated as an encoded JSON
            // envelope. They are decoded from base64 and passed to VerifyStatusCode, which throws
            // if the code is not 200 OK. Any other reply is taken as file data.
            if (str.StartsWith("ew0KICAiY29kZSI6") ||
                str.StartsWith("eyJjb2RlIjo"))
            {
                var decoded = Convert.FromBase64String(str);
                var check = Brasazo.OtdrDataFormat.SorSerialization.Encoding.UTF8.GetString(decoded);
                VerifyStatusCode(check, HttpStatusCode.OK);
            }
            // The same custom encoding that turned the response bytes into text turns them back
            // into bytes, so the payload is returned as sent.
            bytes = client.Encoding.GetBytes(str);
            // Unzip if file is zipped.
            if (bytes.IsGZip())
                bytes = bytes.Gunzip();
            return bytes;
        }

        /// <summary>
        /// int.Parse on the X-Total-Count header throws if the header is missing from the envelope
        /// or is not a number.
        /// </summary>
        private async Task<Tuple<int, List<ApiFile>>> CallGetFilesWithTotalCountService(CancellationToken? ct, string query, string body = null)
        {
            var envelope = await CallGetFilesService(ct, query, body);
            var result = envelope.Body;
            return new Tuple<int, List<ApiFile>>(int.Parse(envelope.Headers["X-Total-Count"]), result);
        }

        /// <summary>
        /// With a null body the query is a plain download; otherwise the body is uploaded as JSON.
        /// The token, when given, cancels the WebClient request.
        /// </summary>
        private async Task<ResponseEnvelope<List<ApiFile>>> CallGetFilesService(CancellationToken? ct, string query, string body = null)
        {
            var uri = BuildUri(query);
            var client = CreateClient(ct);

            var getString = body == null ? await client.DownloadStringTaskAsync(uri)
                : await client.JsonContentType().UploadStringTaskAsync(uri, body);
            VerifyStatusCode(getString, HttpStatusCode.OK);
            return DeserializeJson<List<ApiFile>>(getString);
        }

        /// <summary>
        /// The expected status code varies by endpoint: Created for most creates, OK for lookups
        /// and tools, and NoContent for deletes and resets done through POST.
        /// </summary>
        private async Task<ResponseEnvelope<T>> CallPostService<T>(string query, string body, HttpStatusCode expectedStatusCode = HttpStatusCode.Created)
        {
            var uri = BuildUri(query);
            _applicationLogger.Debug("Post request body {@body}", body);
            string pResult = await CreateClient().JsonContentType().UploadStringTaskAsync(uri, body);
            VerifyStatusCode(pResult, expectedStatusCode);
            return DeserializeJson<T>(pResult);
        }

        /// <summary>
        /// Same flow as the generic overload but without reading a body; it is used where only the
        /// status matters.
        /// </summary>
        private async Task CallPostService(string query, string body, HttpStatusCode expectedStatusCode = HttpStatusCode.Created)
        {
            var uri = BuildUri(query);
            _applicationLogger.Debug("Post request body {@body}", body);
            var result = await CreateClient().JsonContentType()
                .UploadStringTaskAsync(uri, body);
            VerifyStatusCode(result, expectedStatusCode);
        }

        /// <summary>
        /// Upload base64 encoded data with <see cref="WebClientUploaderBase64Encoding" /> encoding.
        /// </summary>
        private async Task<ResponseEnvelope<T>> CallUploadService<T>(string query, string filename, byte[] data)
        {
            var uri = BuildUri(query);
            var client = CreateClient();
            client.Encoding = new WebClientUploaderBase64Encoding();
            var encodedBytes = data.Gzip();
            var encoded = client.Encoding.GetString(encodedBytes, 0, encodedBytes.Length);
            var response = await client.OctetStreamContentType().GzipContentEncoding().ContentDisposition(filename).UploadStringTaskAsync(uri, encoded);
            var decoded = client.Encoding.GetBytes(response);
            var result = Brasazo.OtdrDataFormat.SorSerialization.Encoding.UTF8.GetString(decoded);
            VerifyStatusCode(result, HttpStatusCode.Created);
            return DeserializeJson<T>(result);
        }

        private async Task CallDeleteService(string query)
        {
            var uri = BuildUri(query);
            // Deletes go out as an upload of an empty JSON object "{}" through
            // OverridePostToDelete, and success means 204 NoContent.
            var result = await CreateClient().JsonContentType().OverridePostToDelete().
                UploadStringTaskAsync(uri, "{}");
            VerifyStatusCode(result, HttpStatusCode.NoContent);
        }

        private async Task CallPatchService(string query, string body)
        {
            await DoCallPutOrPatchService(query, body);
        }

        private async Task CallPutService(string query, string body)
        {
            await DoCallPutOrPatchService(query, body, isPatch: false);
        }

        /// <summary>
        /// PATCH and PUT share one path. Both send JSON, differ only in the override applied to the
        /// client, and both require 204 NoContent.
        /// </summary>
        private async Task DoCallPutOrPatchService(string query, string body, bool isPatch = true)
        {
            var uri = BuildUri(query);
            var client = CreateClient();
            if (isPatch)
                client.JsonContentType().OverridePostToPatch();
            else
                client.JsonContentType().OverridePostToPut();
            var result = await client.UploadStringTaskAsync(uri, body);
            VerifyStatusCode(result, HttpStatusCode.NoContent);
        }


        private string GetNameJson(string name)
        {
            dynamic container = new ExpandoObject();
            container.name = name;
            return SerializeToJson(container);
        }

        /// <summary>
        /// Builds one part entry per GenerateReportPart. fileIds are joined into one comma string,
        /// and settings become a field-name to value map, or null when the part has no selected
        /// setting. For example, media PDF gives type "pdf"; any other media gives "xlsx".
        /// </summary>
        private string GetReportJson(Guid? collectionId, string name, ReportMedia media, List<GenerateReportPart> parts, int distanceUnit, string locale)
        {
            var settings = new List<dynamic>();
            foreach (var part in parts)
            {
                var setting = part.GetSelectedReportSetting();
                dynamic reportSetting = new ExpandoObject();
                reportSetting.reportId = part.SelectedReportTag.Id;
                reportSetting.fileIds = string.Join(",", part.Files.Select(x => x.Id));
                // ToDictionary throws if two dynamic fields share a name.
                reportSetting.settings = setting == null ? null : setting.DynamicFields.ToDictionary(x => x.Field.Name, x => x.Value);
                reportSetting.distanceZoomArea = part.DistanceZoomArea;
                reportSetting.markersModeAndSettings = part.MarkersModeAndSettings;
                reportSetting.applyPassFailThresholds = part.EnablePassFail;
                reportSetting.bidirZoomArea = part.BidirZoomArea;
                reportSetting.bidirVerticalOffsets = part.BidirVerticalOffsets;
                settings.Add(reportSetting);
            }

            dynamic container = new ExpandoObject();
            container.collectionId = collectionId;
            container.name = name;
            container.type = media == ReportMedia.PDF ? "pdf" : "xlsx";
            container.distanceUnit = distanceUnit;
            container.parts = settings;
            container.locale = locale;
            return SerializeToJson(container);
        }

        private string GetLinkMapSettingsJson(List<Guid> sorFileIds, double macrobendThreshold)
        {
            dynamic container = new ExpandoObject();
            container.sorFileIds = sorFileIds.Select(x => x);
            container.macrobendThreshold = macrobendThreshold;
            return SerializeToJson(container);
        }

        private string GetParentIdJson(Guid? parentId)
        {
            dynamic container = new ExpandoObject();
            container.parentId = parentId;
            return SerializeToJson(container);
        }


        private string GetNameParentIdJson(string name, Guid? parentId)
        {
            dynamic container = new ExpandoObject();
            container.name = name;
            container.parentId = parentId;
            return SerializeToJson(container);
        }

        /// <summary>
        /// Every JSON reply is read as a ResponseEnvelope&lt;T&gt;, so the payload has to sit under
        /// the envelope's body.
        /// </summary>
        private ResponseEnvelope<T> DeserializeJson<T>(string json)
        {
            return _serializer.DeserializeJson<ResponseEnvelope<T>>(json);
        }

        private string SerializeToJson(object value)
        {
            return _serializer.SerializeToJson(value);
        }

        /// <summary>
        /// The envelope parameter is only forwarded. All current callers leave it true, so every
        /// URI built here requests an enveloped reply.
        /// </summary>
        private Uri BuildUri(string query, bool envelope = true)
        {
            var uri = new Uri(BuildUriStr(query, envelope));
            return uri;
        }

        /// <summary>
        /// Appends parameters in a fixed order. For example, query collections/5 with a project id,
        /// no connection id and envelope on gives
        /// {base}/v1/collections/5?projectId={id}&amp;envelope=true&amp;userAgent={agent}.
        /// questionOrAmpersand starts as '&amp;' when the query already has '?', so parameters
        /// never get a second '?'. userAgent is always appended, even when no agent was set.
        /// </summary>
        private string BuildUriStr(string query, bool envelope = true, bool includeBase = true)
        {
            string builder = string.Empty;
            if (includeBase)
            {
                // The base plus "/v1" always gets a trailing '/' so the relative query can be
                // added directly.
                builder = _baseAddress + "/" + Version;
                if (builder.Last() != '/')
                    builder += "/";
            }
            builder += query;

            var questionOrAmpersand = query.Contains("?") ? "&" : "?";
            if (_projectId.HasValue)
            {
                builder += questionOrAmpersand + string.Format("projectId={0}", _projectId.Value);
                questionOrAmpersand = "&";
            }
            if (!string.IsNullOrEmpty(_connectionId))
            {
                builder += questionOrAmpersand + string.Format("connectionid={0}", _connectionId);
                questionOrAmpersand = "&";
            }
            if (envelope)
            {
                builder += questionOrAmpersand + "envelope=true";
                questionOrAmpersand = "&";
            }
            builder += questionOrAmpersand + "userAgent=" + _fiberizerUserAgent;

            _applicationLogger.Debug(builder);
            return builder;
        }

        /// <summary>
        /// Every reply is expected to be a JSON object with a case-insensitive "code" member. On a
        /// mismatch, the body's "message" member, when a body exists, becomes the exception message
        /// along with the actual code.
        /// </summary>
        private void VerifyStatusCode(string result, HttpStatusCode expectedStatusCode)
        {
            var envelope = JObject.Parse(result);
            var responseCode = envelope.GetValue("code", StringComparison.OrdinalIgnoreCase).ToObject<HttpStatusCode>();
            if (responseCode != expectedStatusCode)
            {
                var message = string.Empty;
                var body = envelope.GetValue("body", StringComparison.OrdinalIgnoreCase);
                if (body != null)
                {
                    message = body.ToObject<JObject>().GetValue("message", StringComparison.OrdinalIgnoreCase).ToString();
                }
                throw new WebApiStatusCodeException(responseCode, message);
            }
        }

        /// <summary>
        /// Same check for one entry of a batch reply. The batchPart label is put in front of the
        /// server message so the failing sub-request can be told apart.
        /// </summary>
        private void VerifyBatchStatusCode(JObject responseEnvelope, HttpStatusCode exptectedStatusCode, string batchPart)
        {
            var responseCode = responseEnvelope.GetValue("code", StringComparison.OrdinalIgnoreCase).ToObject<HttpStatusCode>();
            if (responseCode != exptectedStatusCode)
            {
                var message = batchPart + " ";
                var body = responseEnvelope.GetValue("body", StringComparison.OrdinalIgnoreCase);
                message += body.ToObject<JObject>().GetValue("message", StringComparison.OrdinalIgnoreCase).ToString();
                throw new WebApiStatusCodeException(responseCode, message);
            }
        }
        private WebClient CreateClient()
        {
            return CreateClient(null);
        }

        /// <summary>
        /// Each call gets a fresh WebClient with UTF-8 text encoding. When credentials are not
        /// cookie-based, a basic Authorization header is added. A token registers CancelAsync, so
        /// cancelling aborts the pending request.
        /// </summary>
        private WebClient CreateClient(CancellationToken? ct)
        {
            var client = new WebClient { Encoding = Encoding.UTF8 };
            if (!_credentials.AuthByCoockie)
            {
                client.Headers.Add("Authorization: " + _credentials.BasicAuthHeader);
            }
            if (ct.HasValue)
                ct.Value.Register(client.CancelAsync);
            return client;
        }
        #endregion HelperMethods

        #region BatchRequests
        /// <summary>
        /// Builds up to six GET sub-requests, posts them in one batch that must return 200 OK, then
        /// reads each reply by index. The Body positions 0 to 5 depend on the order the requests
        /// are added, so that order and the indices below must change together. With
        /// onlyCollections, only the first request is sent and checked.
        /// </summary>
        public async Task<LoadProjectBatch> LoadProjectBatch(bool onlyCollections = false)
        {
            var batchRequests = new List<JsonRequestMessage>(6) { CreateJsonRequest(HttpMethod.Get, "collections?include=tree") };
            if (!onlyCollections)
            {
                batchRequests.Add(CreateJsonRequest(HttpMethod.Get, "reports"));
                batchRequests.Add(CreateJsonRequest(HttpMethod.Get, "routes"));
                batchRequests.Add(CreateJsonRequest(HttpMethod.Get, "routes/collections"));
                batchRequests.Add(CreateJsonRequest(HttpMethod.Get, "otdrs"));
                batchRequests.Add(CreateJsonRequest(HttpMethod.Get, "rtus?include=connections&include=ports"));
            }

            // The outer post succeeding does not mean each part did; every entry's own code is
            // checked below before its body is used.
            var r = await CallPostService<List<JObject>>("batch", SerializeToJson(batchRequests), HttpStatusCode.OK);

            var collections = r.Body[0];
            VerifyBatchStatusCode(collections, HttpStatusCode.OK, "collections");
            if (onlyCollections)
            {
                return new LoadProjectBatch()
                {
                    RootCollections = collections.GetValue("body", StringComparison.OrdinalIgnoreCase).ToObject<List<ApiCollection>>()
                };
            }
            var reports = r.Body[1];
            VerifyBatchStatusCode(reports, HttpStatusCode.OK, "reports");
            var routes = r.Body[2];
            VerifyBatchStatusCode(routes, HttpStatusCode.OK, "routes");
            var routesCollections = r.Body[3];
            VerifyBatchStatusCode(routesCollections, HttpStatusCode.OK, "route collections");
            var otdrs = r.Body[4];
            VerifyBatchStatusCode(otdrs, HttpStatusCode.OK, "otdrs");
            var rtus = r.Body[5];
            VerifyBatchStatusCode(rtus, HttpStatusCode.OK, "rtus");

            return new LoadProjectBatch()
            {
                RootCollections = collections.GetValue("body", StringComparison.OrdinalIgnoreCase).ToObject<List<ApiCollection>>(),
                ReportCollections = reports.GetValue("body", StringComparison.OrdinalIgnoreCase).ToObject<List<ApiReport>>(),
                Routes = routes.GetValue("body", StringComparison.OrdinalIgnoreCase).ToObject<List<ApiRoute>>(),
                RouteRoot = routesCollections.GetValue("body", StringComparison.OrdinalIgnoreCase).ToObject<ApiRouteCollectionRoot>(),
                Otdrs = otdrs.GetValue("body", StringComparison.OrdinalIgnoreCase).ToObject<List<ApiOtdr>>(),
                Rtus = rtus.GetValue("body", StringComparison.OrdinalIgnoreCase).ToObject<List<ApiRtu>>(),

            };
        }

        /// <summary>
        /// Sub-request URLs keep the base, version, project and connection parameters but leave out
        /// envelope=true; each batch entry still returns its own code and body object.
        /// </summary>
        private JsonRequestMessage CreateJsonRequest(HttpMethod method, string url)
        {
            return new JsonRequestMessage
            {
                Method = method.ToString(),
                Url = BuildUriStr(url, envelope: false)
            };
        }
        #endregion
        public async Task<ApiSorCommonProperties> GetSorCommonProperties(List<Guid> fileIds)
        {
            var reqbody = SerializeToJson(fileIds);
            var result = (await CallPostService<ApiSorCommonProperties>("files/getSorCommonProperties", reqbody, HttpStatusCode.OK)).Body;
            return result;
        }

        public async Task SetSorCommonProperties(List<Guid> sorIds, ApiSorCommonProperties changeset)
        {
            // The anonymous object serializes with member names sorIds and changeset, and success
            // is 204 NoContent with no body read.
            await CallPostService("files/setSorCommonProperties", SerializeToJson(new { sorIds, changeset }), HttpStatusCode.NoContent);
        }

        public async Task<ApiLinkMap> ChangeLinkMapSpan(ApiLinkMap linkMap, ChangedLinkMapSpanParameters parameters)
        {
            // The current link map and the span change go together in one request object, and the
            // server returns the updated link map with 200 OK.
            var reqbody = SerializeToJson(new ApiChangeLinkMapSpanSettings() { LinkMap = linkMap, Parameters = parameters });
            var result = (await CallPostService<ApiLinkMap>("/tools/change-linkmap-span", reqbody, HttpStatusCode.OK)).Body;
            return result;
        }
    }
}
