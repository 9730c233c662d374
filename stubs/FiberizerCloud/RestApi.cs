// Stands in for the cloud server's REST API under /v1/, as 007's WebApiClient calls it: HTTP 200 always with
// the envelope {code, headers {X-Total-Count}, body} in camelCase JSON (errors: body.message), the method in
// X-HTTP-Method-Override, gzip uploads and downloads, Basic authorization (user = e-mail), the project in ?projectId=
// and the caller's SignalR connection in ?connectionid= (its changes are pushed to the project's other connections).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Fiberizer.Dal.Models;
using FiberizerApi.Shared;
using FiberizerApi.Shared.Models;
using FiberizerApi.Shared.Models.LinkMap;
using FiberizerApi.Site.Infrastracture;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerShared.Filter;
using FiberizerShared.ReportGenerator;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FiberizerCloud
{
    public static class RestApi
    {
        private class Result
        {
            public int Code { get; set; }
            public object Body { get; set; }
            public int? TotalCount { get; set; }
            public byte[] Data { get; set; }
        }

        private class Call
        {
            public string Method { get; set; }
            public string[] Path { get; set; }
            public Dictionary<string, List<string>> Query { get; set; }
            public string User { get; set; }
            public CloudProject Project { get; set; }
            public string ConnectionId { get; set; }
            public byte[] Body { get; set; }
            public string FileName { get; set; }

            public string Q(string name)
            {
                List<string> values;
                return Query.TryGetValue(name, out values) ? values.Last() : null;
            }

            public bool Includes(string what)
            {
                List<string> values;
                return Query.TryGetValue("include", out values) && values.SelectMany(v => v.Split(',')).Contains(what, StringComparer.OrdinalIgnoreCase);
            }

            public T Json<T>()
            {
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Body), JsonSettings.SerializerSettings);
            }

            public void Push(string hub, string method, params object[] args)
            {
                SignalRServer.Push(Project.Project.Id, ConnectionId, hub, method, args);
            }
        }

        public static bool TryHandle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            if (!path.StartsWith("/v1/") && path != "/v1")
                return false;
            var request = context.Request;
            byte[] body;
            using (var stream = new MemoryStream())
            {
                request.InputStream.CopyTo(stream);
                body = stream.ToArray();
            }
            if (string.Equals(request.Headers["Content-Encoding"], "gzip", StringComparison.OrdinalIgnoreCase))
                body = Gunzip(body);
            var disposition = Regex.Match(request.Headers["Content-Disposition"] ?? "", "filename\\s*=\\s*\"?([^\";]+)\"?");
            var result = Dispatch(request.Headers["X-HTTP-Method-Override"] ?? request.HttpMethod, request.Url, request.Headers["Authorization"], body,
                disposition.Success ? disposition.Groups[1].Value.Trim() : null);
            var response = context.Response;
            response.StatusCode = 200;
            byte[] bytes;
            if (result.Data != null)
            {
                bytes = result.Data;
                response.ContentType = "application/octet-stream";
            }
            else
            {
                bytes = Encoding.UTF8.GetBytes(Envelope(result).ToString(Formatting.None));
                response.ContentType = "application/json; charset=utf-8";
            }
            if ((request.Headers["Accept-Encoding"] ?? "").Contains("gzip") && result.Data != null)
            {
                bytes = Gzip(bytes);
                response.AddHeader("Content-Encoding", "gzip");
            }
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            return true;
        }

        private static JObject Envelope(Result result)
        {
            var serializer = JsonSerializer.Create(JsonSettings.SerializerSettings);
            var headers = new JObject();
            if (result.TotalCount != null)
                headers["X-Total-Count"] = result.TotalCount.Value.ToString();
            return new JObject
            {
                ["code"] = result.Code,
                ["headers"] = headers,
                ["body"] = result.Body == null ? JValue.CreateNull() : JToken.FromObject(result.Body, serializer)
            };
        }

        private static Result Dispatch(string method, Uri url, string authorization, byte[] body, string fileName)
        {
            var call = new Call
            {
                Method = method.ToUpperInvariant(),
                Path = url.AbsolutePath.Substring(3).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries),
                Query = ParseQuery(url.Query),
                Body = body ?? new byte[0],
                FileName = fileName
            };
            call.User = CloudData.Authenticate(authorization);
            if (call.User == null)
                return Error(401, "Authorization has been denied for this request.");
            call.ConnectionId = call.Q("connectionid");
            Guid projectId;
            if (Guid.TryParse(call.Q("projectId"), out projectId))
            {
                call.Project = CloudData.FindProject(projectId, call.User);
                if (call.Project == null)
                    return Error(404, "Project not found");
            }
            try
            {
                return Route(call);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("REST " + method + " " + url + ": " + e);
                return Error(e is JsonException || e is FormatException ? 400 : 500, e.Message);
            }
        }

        private static Result Route(Call call)
        {
            var p = call.Path;
            var m = call.Method;
            if (p.Length == 0)
                return Ok(new object());
            switch (p[0])
            {
                case "projects":
                    return Projects(call);
                case "shares":
                    if (m == "POST")
                    {
                        var link = call.Json<ApiShareLink>();
                        return new Result { Code = 201, Body = new ApiShareLink { Id = link.Id, Type = link.Type } };
                    }
                    break;
                case "batch":
                    if (m == "POST")
                        return Batch(call);
                    break;
                case "settings":
                    return Settings(call);
            }
            if (call.Project == null)
                return Error(400, "projectId is required");
            switch (p[0])
            {
                case "collections":
                    return Collections(call);
                case "files":
                    return Files(call);
                case "extra":
                    return Extra(call);
                case "reports":
                    return Reports(call);
                case "otdrs":
                    return Instruments(call, call.Project.Otdrs, o => o.Id, (o, id) => o.Id = id, "OtdrsHub", "OnAddOtdr", "OnDeleteOtdrs");
                case "rtus":
                    return Instruments(call, call.Project.Rtus, r => r.Id, (r, id) => r.Id = id, "RtusHub", "OnAddRtu", "OnDeleteRtus");
                case "routes":
                    return Routes(call);
                case "network":
                    return Network(call);
                case "tools":
                    return Tools(call);
                case "copy":
                    if (call.Method != "POST")
                        break;
                    var copy = call.Json<ApiCopy>();
                    var from = CloudData.FindProject(copy.FromProjectId, call.User);
                    if (from == null)
                        return Error(404, "Project not found");
                    var copied = CloudData.Copy(from, call.Project, copy);
                    call.Push("CopyHub", "OnCopy", copied);
                    return Ok(copied);
            }
            return Error(404, "No such resource: " + string.Join("/", p));
        }

        #region Projects

        private static Result Projects(Call call)
        {
            var p = call.Path;
            var m = call.Method;
            if (p.Length == 1 && m == "GET")
                return Ok(CloudData.GetProjects(call.User).Select(x => x.Project).ToList());
            if (p.Length == 1 && m == "POST")
                return Created(CloudData.AddProject(call.User, (string)call.Json<JObject>()["name"]).Project);
            Guid id;
            if (!Guid.TryParse(p[1], out id))
                return Error(400, "Bad project id");
            var project = CloudData.FindProject(id, call.User);
            if (project == null)
                return Error(404, "Project not found");
            call.Project = project;
            if (p.Length == 2 && m == "PATCH")
            {
                lock (CloudData.Sync)
                    project.Project.Name = (string)call.Json<JObject>()["name"];
                call.Push("ProjectsHub", "OnUpdateProject", project.Project);
                return NoContent();
            }
            if (p.Length == 2 && m == "DELETE")
            {
                if (project.Project.IsDefault)
                    return Error(400, "The default project cannot be deleted");
                CloudData.RemoveProject(id);
                call.Push("ProjectsHub", "OnDeleteProject", id);
                return NoContent();
            }
            if (p.Length == 3 && m == "POST" && p[2] == "reset")
            {
                CloudData.Reset(project);
                call.Push("ProjectsHub", "OnResetProject", id);
                return NoContent();
            }
            var user = call.Q("user");
            if (p.Length == 3 && m == "POST" && p[2] == "invite")
            {
                if (user == null || !CloudData.IsUser(user))
                    return Error(404, "No such user: " + user);
                var member = new ApiProjectTeamMember { UserName = user, Role = ApiUserRole.Member };
                lock (CloudData.Sync)
                {
                    if (project.Project.Team.Any(t => string.Equals(t.UserName, user, StringComparison.OrdinalIgnoreCase)))
                        return Error(409, user + " is already on the team");
                    project.Project.Team.Add(member);
                }
                call.Push("ProjectsHub", "OnAddTeamMember", id, member);
                return Ok(member);
            }
            if (p.Length == 3 && m == "POST" && p[2] == "leave")
            {
                lock (CloudData.Sync)
                    project.Project.Team.RemoveAll(t => t.Role != ApiUserRole.Owner && string.Equals(t.UserName, user, StringComparison.OrdinalIgnoreCase));
                call.Push("ProjectsHub", "OnDeleteTeamMember", id, user);
                return NoContent();
            }
            return Error(404, "No such resource");
        }

        private static Result Batch(Call call)
        {
            var results = new List<JObject>();
            foreach (var request in call.Json<List<JObject>>())
            {
                var result = Dispatch((string)request["method"], new Uri((string)request["url"]), null, null, null, call);
                var item = Envelope(result);
                item.Remove("headers");
                results.Add(item);
            }
            return Ok(results);
        }

        // A request of a batch: the batch's user.
        private static Result Dispatch(string method, Uri url, string authorization, byte[] body, string fileName, Call batch)
        {
            var user = batch.User;
            var call = new Call
            {
                Method = method.ToUpperInvariant(),
                Path = url.AbsolutePath.Substring(url.AbsolutePath.IndexOf("/v1", StringComparison.Ordinal) + 3).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries),
                Query = ParseQuery(url.Query),
                Body = new byte[0],
                User = user
            };
            Guid projectId;
            if (Guid.TryParse(call.Q("projectId"), out projectId))
                call.Project = CloudData.FindProject(projectId, user);
            else
                call.Project = batch.Project;
            try
            {
                return Route(call);
            }
            catch (Exception e)
            {
                return Error(500, e.Message);
            }
        }

        #endregion

        #region Collections

        private static Result Collections(Call call)
        {
            var p = call.Path;
            var m = call.Method;
            var project = call.Project;
            if (p.Length == 1 && m == "POST")
            {
                var json = call.Json<JObject>();
                var collection = CloudData.AddCollection(project, (string)json["name"], (Guid?)json["parentId"]);
                call.Push("CollectionsHub", "OnAddCollection", collection);
                return Created(collection);
            }
            if (p.Length == 1 && m == "GET")
            {
                var parent = call.Q("parentId");
                return Ok(CloudData.GetCollections(project, parent == null || parent == "null" ? (Guid?)null : Guid.Parse(parent), call.Includes("tree")));
            }
            var id = Guid.Parse(p[1]);
            ApiCollection stored;
            lock (CloudData.Sync)
                stored = project.Collections.FirstOrDefault(c => c.Id == id);
            if (stored == null)
                return Error(404, "Collection not found");
            if (p.Length == 2 && m == "GET")
                return Ok(CloudData.Describe(project, stored, call.Includes("tree")));
            if (p.Length == 2 && m == "PATCH")
            {
                var json = call.Json<JObject>();
                lock (CloudData.Sync)
                {
                    if (json["name"] != null)
                        stored.Name = (string)json["name"];
                    if (json.Property("parentId") != null)
                        stored.ParentId = (Guid?)json["parentId"];
                }
                call.Push("CollectionsHub", "OnUpdateCollection", CloudData.Describe(project, stored, false));
                return NoContent();
            }
            if (p.Length == 2 && m == "DELETE")
            {
                CloudData.DeleteCollection(project, id);
                call.Push("CollectionsHub", "OnDeleteCollection", id);
                return NoContent();
            }
            return Error(404, "No such resource");
        }

        #endregion

        #region Files

        private static Result Files(Call call)
        {
            var p = call.Path;
            var m = call.Method;
            var project = call.Project;
            if (p.Length == 1 && m == "GET")
            {
                Func<StoredFile, bool> filter = f => true;
                var collectionId = call.Q("collectionId");
                if (collectionId == "null")
                    filter = f => f.CollectionId == null;
                else if (collectionId != null)
                {
                    var id = Guid.Parse(collectionId);
                    filter = f => f.CollectionId == id;
                }
                else if (call.Q("reportId") != null)
                {
                    var id = Guid.Parse(call.Q("reportId"));
                    filter = f => f.ReportId == id;
                }
                else if (call.Q("routeId") != null)
                {
                    var id = Guid.Parse(call.Q("routeId"));
                    filter = f => f.RouteId == id;
                }
                else if (call.Q("rootRoute") == "true")
                    filter = f => f.RouteId != null;
                return Page(call, filter);
            }
            if (p.Length == 1 && m == "POST")
            {
                if (string.IsNullOrEmpty(call.FileName))
                    return Error(400, "No file name");
                var collectionId = call.Q("collectionId");
                var file = CloudData.AddFile(project, collectionId == null ? (Guid?)null : Guid.Parse(collectionId),
                    Path.GetFileNameWithoutExtension(call.FileName), Path.GetExtension(call.FileName), call.Body, null);
                return Created(file.Meta);
            }
            if (p.Length == 2 && m == "POST" && p[1] == "delete")
            {
                var ids = call.Json<List<Guid>>();
                CloudData.DeleteFiles(project, ids);
                call.Push("FilesHub", "OnDeleteFiles", ids);
                return NoContent();
            }
            if (p.Length == 2 && m == "POST" && p[1] == "orderfileids")
            {
                var ids = new HashSet<Guid>(call.Json<List<Guid>>());
                return Ok(CloudData.Query(project, f => ids.Contains(f.Meta.Id), Types(call), call.Q("sort")).Select(f => f.Meta.Id).ToArray());
            }
            if (p.Length == 2 && m == "POST" && p[1] == "getSorCommonProperties")
                return Ok(SorOperations.GetCommonProperties(project, call.Json<List<Guid>>()));
            if (p.Length == 2 && m == "POST" && p[1] == "setSorCommonProperties")
            {
                var json = call.Json<JObject>();
                var ids = json["sorIds"].ToObject<List<Guid>>();
                SorOperations.SetCommonProperties(project, ids, json["changeset"].ToObject<ApiSorCommonProperties>(JsonSerializer.Create(JsonSettings.SerializerSettings)));
                foreach (var id in ids)
                    call.Push("FilesHub", "OnUpdateFile", CloudData.FindFile(project, id).Meta);
                return NoContent();
            }
            var file2 = CloudData.FindFile(project, Guid.Parse(p[1]));
            if (file2 == null)
                return Error(404, "File not found");
            if (p.Length == 2 && m == "GET")
                return Ok(CloudData.Describe(project, file2, call.Includes("collection"), call.Includes("relations")));
            if (p.Length == 2 && m == "PATCH")
            {
                var json = call.Json<JObject>();
                lock (CloudData.Sync)
                {
                    if (json["name"] != null)
                        file2.Meta.Name = (string)json["name"];
                    file2.Meta.LastModifiedDate = DateTime.UtcNow;
                }
                call.Push("FilesHub", "OnUpdateFile", file2.Meta);
                return NoContent();
            }
            if (p.Length == 3 && m == "GET" && p[2] == "data")
            {
                var body = file2.Body;
                if (string.Equals(call.Q("analyze"), "true", StringComparison.OrdinalIgnoreCase))
                    body = SorOperations.Native.Analyze(body, AnalyzeSettings.FromSor);
                if (string.Equals(call.Q("filter"), "true", StringComparison.OrdinalIgnoreCase))
                    body = SorOperations.Filter(body);
                return new Result { Code = 200, Data = body };
            }
            return Error(404, "No such resource");
        }

        private static Result Extra(Call call)
        {
            var p = call.Path;
            var project = call.Project;
            if (p.Length != 2)
                return Error(404, "No such resource");
            switch (p[1])
            {
                case "selectedfiles":
                    var ids = call.Json<List<Guid>>();
                    var files = ids.Select(id => CloudData.FindFile(project, id)).Where(f => f != null)
                        .Select(f => CloudData.Describe(project, f, call.Includes("collection"))).ToList();
                    return new Result { Code = 200, Body = files, TotalCount = files.Count };
                case "otdrfiles":
                    var serial = call.Q("opticalModuleSerialNumber");
                    var mainframe = call.Q("otdrMainframeId");
                    return Page(call, f => f.Meta.Type == "sor" && (serial == null || f.OpticalModuleSerialNumber == serial) && (mainframe == null || f.OtdrMainframeId == mainframe));
                case "protocablefiles":
                    var protoCable = call.Q("protoCableId");
                    return Page(call, f => f.Meta is ApiCableInstanceFile c && (protoCable == null || c.ProtoCableId == Guid.Parse(protoCable)));
                case "filterfiles":
                    return Page(call, FilterPredicate(project, Encoding.UTF8.GetString(call.Body).ToFilterParameters()));
            }
            return Error(404, "No such resource");
        }

        // A saved filter as the local database applies it (PredicateExtensions.ToPredicate, ToSorPredicate): each kind of
        // condition given must hold, by any of its values.
        private static Func<StoredFile, bool> FilterPredicate(CloudProject project, FilterParameters filter)
        {
            List<Tuple<RelationType, Guid, Guid>> relations;
            lock (CloudData.Sync)
                relations = project.Relations.ToList();
            bool Any<T>(List<T> values, Func<T, bool> holds) => values.Count == 0 || values.Any(holds);
            return f =>
            {
                var sor = f.Meta as ApiSorFile;
                return Any(filter.FileNameParts, part => f.Meta.Name.Contains(part))
                       && Any(filter.TagIds, id => f.CollectionId == id)
                       && Any(filter.RelationTypes, type => type == RelationType.NoRelation
                           ? !relations.Any(r => r.Item3 == f.Meta.Id && r.Item1 == RelationType.Cable)
                           : relations.Any(r => r.Item2 == f.Meta.Id && r.Item1 == type))
                       && Any(filter.LastModificationPeriods, period => f.Meta.LastModifiedDate >= period.From && f.Meta.LastModifiedDate < period.To.AddSeconds(1))
                       && (!filter.IsFilterBySor || sor != null
                           && Any(filter.NominalWaveLengths, w => sor.NominalWavelenght == w)
                           && Any(filter.CableIds, id => sor.CableId == id)
                           && Any(filter.LocationIds, id => sor.LocationId == id));
            };
        }

        private static string[] Types(Call call)
        {
            return call.Q("types")?.Split(',').Select(t => t.Trim()).Where(t => t.Length > 0).ToArray();
        }

        // The page (?page= from 1, ?pageSize=) of the files that pass the filter, their types (?types=) and sort (?sort=).
        private static Result Page(Call call, Func<StoredFile, bool> filter)
        {
            var files = CloudData.Query(call.Project, filter, Types(call), call.Q("sort"));
            int page, pageSize;
            IEnumerable<StoredFile> paged = files;
            if (int.TryParse(call.Q("page"), out page) && int.TryParse(call.Q("pageSize"), out pageSize) && pageSize > 0)
                paged = files.Skip((Math.Max(page, 1) - 1) * pageSize).Take(pageSize);
            return new Result { Code = 200, Body = paged.Select(f => CloudData.Describe(call.Project, f, false, call.Includes("relations"))).ToList(), TotalCount = files.Count };
        }

        #endregion

        #region Instruments, routes and network

        // GET the list, POST one (201, with its id), DELETE {id} (204).
        private static Result Instruments<T>(Call call, List<T> list, Func<T, Guid> getId, Action<T, Guid> setId, string hub, string added, string deleted)
        {
            var p = call.Path;
            var m = call.Method;
            if (p.Length == 1 && m == "GET")
            {
                lock (CloudData.Sync)
                    return Ok(list.ToList());
            }
            if (p.Length == 1 && m == "POST")
            {
                var item = call.Json<T>();
                if (getId(item) == Guid.Empty)
                    setId(item, Guid.NewGuid());
                lock (CloudData.Sync)
                {
                    list.RemoveAll(x => getId(x) == getId(item));
                    list.Add(item);
                }
                call.Push(hub, added, item);
                return Created(item);
            }
            if (p.Length == 2 && m == "DELETE")
            {
                var id = Guid.Parse(p[1]);
                lock (CloudData.Sync)
                    list.RemoveAll(x => getId(x) == id);
                call.Push(hub, deleted, new List<Guid> { id });
                return NoContent();
            }
            return Error(404, "No such resource");
        }

        private static Result Routes(Call call)
        {
            var p = call.Path;
            var m = call.Method;
            var project = call.Project;
            if (p.Length >= 2 && p[1] == "collections")
                return RouteCollections(call);
            if (p.Length == 1 && m == "GET")
            {
                lock (CloudData.Sync)
                    return Ok(project.Routes.ToList());
            }
            if (p.Length == 1 && m == "POST")
            {
                var route = call.Json<ApiRoute>();
                route.Id = route.Id == Guid.Empty ? Guid.NewGuid() : route.Id;
                var collectionId = call.Q("collectionId");
                lock (CloudData.Sync)
                {
                    project.Routes.Add(route);
                    if (collectionId != null)
                        project.RouteCollections.First(c => c.Id == Guid.Parse(collectionId)).Routes.Add(route.Id);
                }
                call.Push("RoutesHub", "OnAddRoute", route);
                return Created(route);
            }
            var id = Guid.Parse(p[1]);
            ApiRoute stored;
            lock (CloudData.Sync)
                stored = project.Routes.FirstOrDefault(r => r.Id == id);
            if (stored == null)
                return Error(404, "Route not found");
            if (p.Length == 2 && m == "PATCH")
            {
                var route = call.Json<ApiRoute>();
                lock (CloudData.Sync)
                {
                    stored.NameA = route.NameA;
                    stored.NameB = route.NameB;
                }
                call.Push("RoutesHub", "OnUpdateRoute", stored);
                return NoContent();
            }
            if (p.Length == 2 && m == "DELETE")
            {
                lock (CloudData.Sync)
                {
                    project.Routes.Remove(stored);
                    foreach (var collection in project.RouteCollections)
                        collection.Routes.Remove(id);
                }
                call.Push("RoutesHub", "OnDeleteRoutes", new List<Guid> { id });
                return NoContent();
            }
            if (p.Length == 3 && p[2] == "connection" && (m == "POST" || m == "PATCH"))
            {
                var connection = call.Json<ApiRtuRouteConnection>();
                lock (CloudData.Sync)
                    stored.Connection = connection;
                if (m == "PATCH")
                    return NoContent();
                call.Push("RoutesHub", "OnAddRtuRouteConnection", connection);
                return Created(connection);
            }
            if (p.Length == 3 && p[2] == "connection" && m == "DELETE")
            {
                lock (CloudData.Sync)
                    stored.Connection = null;
                call.Push("RoutesHub", "OnDeleteRtuRouteConnection", id);
                return NoContent();
            }
            return Error(404, "No such resource");
        }

        private static Result RouteCollections(Call call)
        {
            var p = call.Path;
            var m = call.Method;
            var project = call.Project;
            if (p.Length == 2 && m == "GET")
            {
                lock (CloudData.Sync)
                {
                    var inCollections = new HashSet<Guid>(project.RouteCollections.SelectMany(c => c.Routes));
                    return Ok(new ApiRouteCollectionRoot
                    {
                        Children = RouteTree(project, null),
                        Routes = project.Routes.Where(r => !inCollections.Contains(r.Id)).Select(r => r.Id).ToList()
                    });
                }
            }
            if (p.Length == 2 && m == "POST")
            {
                var json = call.Json<JObject>();
                var collection = new ApiRouteCollection { Id = Guid.NewGuid(), Name = (string)json["name"], ParentId = (Guid?)json["parentId"], Routes = new List<Guid>() };
                lock (CloudData.Sync)
                    project.RouteCollections.Add(collection);
                call.Push("RoutesHub", "OnAddRouteCollection", collection);
                return Created(collection);
            }
            var id = Guid.Parse(p[2]);
            ApiRouteCollection stored;
            lock (CloudData.Sync)
                stored = project.RouteCollections.FirstOrDefault(c => c.Id == id);
            if (stored == null)
                return Error(404, "Route collection not found");
            if (p.Length == 3 && m == "PATCH")
            {
                lock (CloudData.Sync)
                    stored.Name = (string)call.Json<JObject>()["name"];
                call.Push("RoutesHub", "OnUpdateRouteCollection", stored);
                return NoContent();
            }
            if (p.Length == 3 && m == "DELETE")
            {
                var deleted = new List<Guid>();
                lock (CloudData.Sync)
                {
                    for (var queue = new Queue<Guid>(new[] { id }); queue.Count > 0;)
                    {
                        var next = queue.Dequeue();
                        deleted.Add(next);
                        foreach (var child in project.RouteCollections.Where(c => c.ParentId == next))
                            queue.Enqueue(child.Id);
                    }
                    project.RouteCollections.RemoveAll(c => deleted.Contains(c.Id));
                }
                call.Push("RoutesHub", "OnDeleteRouteCollections", deleted);
                return NoContent();
            }
            return Error(404, "No such resource");
        }

        private static List<ApiRouteCollection> RouteTree(CloudProject project, Guid? parentId)
        {
            return project.RouteCollections.Where(c => c.ParentId == parentId).Select(c => new ApiRouteCollection
            {
                Id = c.Id,
                Name = c.Name,
                ParentId = c.ParentId,
                Routes = c.Routes.ToList(),
                Children = RouteTree(project, c.Id)
            }).ToList();
        }

        // network/routes and network/fiberTypes: kept as they are sent, and in the inventory (its routes and prototypes).
        private static Result Network(Call call)
        {
            var p = call.Path;
            var m = call.Method;
            var project = call.Project;
            var serializer = JsonSerializer.Create(JsonSettings.SerializerSettings);
            void Keep(Guid id, JObject json)
            {
                project.Infrastructure.Graph.NetRoutes.RemoveAll(r => r.Id == id);
                project.Infrastructure.Prototypes.FiberTypes.Remove(id);
                if (json == null)
                    return;
                if (p[1] == "fiberTypes")
                    project.Infrastructure.Prototypes.FiberTypes[id] = json.ToObject<ApiFiberType>(serializer);
                else
                {
                    var route = json.ToObject<ApiNetRoute>(serializer);
                    project.Infrastructure.Graph.NetRoutes.Add(new FiberizerWeb.FiberizerWebDataOperationsService.NetRoute { Id = id, Name = route.Name, Cables = route.Path ?? new List<string>(), EndLocations = route.Locations ?? new List<Guid>() });
                }
            }
            if (p.Length < 2 || (p[1] != "routes" && p[1] != "fiberTypes"))
                return Error(404, "No such resource");
            var list = p[1] == "routes" ? project.NetRoutes : project.FiberTypes;
            if (p.Length == 2 && m == "POST")
            {
                var json = call.Json<JObject>();
                json["id"] = Guid.NewGuid();
                lock (CloudData.Sync)
                {
                    list.Add(json);
                    Keep((Guid)json["id"], json);
                }
                return Created(json);
            }
            if (p.Length == 3 && m == "POST" && p[2] == "delete")
            {
                var ids = call.Json<List<Guid>>();
                lock (CloudData.Sync)
                {
                    list.RemoveAll(x => ids.Contains((Guid)x["id"]));
                    foreach (var id in ids)
                        Keep(id, null);
                }
                return NoContent();
            }
            if (p.Length == 3 && (m == "PATCH" || m == "PUT"))
            {
                var id = Guid.Parse(p[2]);
                var json = call.Json<JObject>();
                json.Remove("Id");
                json["id"] = id;
                lock (CloudData.Sync)
                {
                    if (list.RemoveAll(x => (Guid)x["id"] == id) == 0)
                        return Error(404, "Not found");
                    list.Add(json);
                    Keep(id, json);
                }
                return NoContent();
            }
            return Error(404, "No such resource");
        }

        #endregion

        // tools/linkMap {sorFileIds, macrobendThreshold}, tools/change-linkmap-span {linkMap, parameters}: the native service's.
        private static Result Tools(Call call)
        {
            var p = call.Path;
            if (p.Length != 2 || call.Method != "POST")
                return Error(404, "No such resource");
            var json = call.Json<JObject>();
            var serializer = JsonSerializer.Create(JsonSettings.SerializerSettings);
            string linkMap;
            if (p[1] == "linkMap")
                linkMap = SorOperations.BuildLinkMap(call.Project, json["sorFileIds"].ToObject<List<Guid>>(), (double)json["macrobendThreshold"]);
            else if (p[1] == "change-linkmap-span")
                linkMap = SorOperations.Native.ChangeLinkMapSpan(json["linkMap"].ToString(), json["parameters"].ToObject<ChangedLinkMapSpanParameters>(serializer));
            else
                return Error(404, "No such resource");
            return Ok(JToken.Parse(linkMap));
        }

        #region Reports and settings

        private static Result Reports(Call call)
        {
            var p = call.Path;
            var m = call.Method;
            var project = call.Project;
            if (p.Length == 1 && m == "GET")
            {
                lock (CloudData.Sync)
                    return Ok(project.Reports.ToList());
            }
            if (p.Length == 1 && m == "POST")
            {
                if (string.IsNullOrEmpty(call.FileName))
                    return Error(400, "No file name");
                // The template's kind as the local database reads it (DataServiceExtensions.GetReportInfoAndValidate).
                if (!Path.GetExtension(call.FileName).Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                    return Error(400, "xlsx required");
                var info = FiberizerReport.ReportGenerator.GetReportInfo(call.Body);
                if (info.ReportType == ApiReportType.Unknown || info.Unsupported)
                    return Error(400, info.Unsupported ? "unsupported old report format" : "unknown report type");
                var report = new ApiReport { Id = Guid.NewGuid(), Name = Path.GetFileNameWithoutExtension(call.FileName), ReportType = info.ReportType, Version = "1", Locale = "en" };
                lock (CloudData.Sync)
                {
                    project.Reports.Add(report);
                    project.ReportBodies[report.Id] = call.Body;
                }
                call.Push("ReportsHub", "OnAddReport", report);
                return Created(report);
            }
            if (p.Length == 2 && m == "POST" && p[1] == "delete")
            {
                var ids = call.Json<List<Guid>>();
                lock (CloudData.Sync)
                    project.Reports.RemoveAll(r => ids.Contains(r.Id) && !r.IsDefault);
                call.Push("ReportsHub", "OnDeleteReports", ids);
                return NoContent();
            }
            if (p.Length == 2 && m == "POST" && p[1] == "create")
            {
                var json = call.Json<JObject>();
                var serializer = JsonSerializer.Create(JsonSettings.SerializerSettings);
                var request = new GenerateReport
                {
                    CollectionId = (Guid?)json["collectionId"],
                    Name = (string)json["name"],
                    Media = (string)json["type"] == "pdf" ? ReportMedia.Pdf : ReportMedia.Excel,
                    DistanceUnit = (int)json["distanceUnit"],
                    Locale = (string)json["locale"],
                    // A part's file ids come joined by commas.
                    Templates = json["parts"].Select(part =>
                    {
                        part["fileIds"] = new JArray(((string)part["fileIds"]).Split(','));
                        return part.ToObject<GenerateReportTemplate>(serializer);
                    }).ToList()
                };
                lock (CloudData.Sync)
                    if (request.Templates.Any(t => project.Reports.All(r => r.Id != t.ReportId)))
                        return Error(404, "Report not found");
                return Created(ReportGeneration.CreateReport(project, request).Meta);
            }
            ApiReport stored;
            lock (CloudData.Sync)
                stored = project.Reports.FirstOrDefault(r => r.Id == Guid.Parse(p[1]));
            if (stored == null)
                return Error(404, "Report not found");
            if (p.Length == 2 && m == "PATCH")
            {
                lock (CloudData.Sync)
                    stored.Name = (string)call.Json<JObject>()["name"];
                call.Push("ReportsHub", "OnUpdateReport", stored);
                return NoContent();
            }
            if (p.Length == 3 && m == "GET" && p[2] == "settings")
            {
                byte[] template;
                lock (CloudData.Sync)
                    template = project.ReportBodies[stored.Id];
                // As the local database reads them (LocalDataStore.GetReportSettings).
                return Ok(new FiberizerReport.ReportSettingProvider().Get(template).ToApiReportSettings());
            }
            return Error(404, "No such resource");
        }

        // The user's settings (PUT keeps what GET gives back).
        private static Result Settings(Call call)
        {
            var key = call.User;
            if (call.Method == "GET")
            {
                lock (CloudData.Sync)
                    return Ok(CloudData.UserSettings.TryGetValue(key, out var settings) ? settings : new JObject());
            }
            if (call.Method == "PUT")
            {
                var settings = JToken.Parse(Encoding.UTF8.GetString(call.Body));
                lock (CloudData.Sync)
                    CloudData.UserSettings[key] = settings;
                return NoContent();
            }
            return Error(404, "No such resource");
        }

        #endregion

        #region Helpers

        private static Dictionary<string, List<string>> ParseQuery(string query)
        {
            var result = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                var name = Uri.UnescapeDataString(parts[0]);
                if (!result.ContainsKey(name))
                    result[name] = new List<string>();
                result[name].Add(parts.Length > 1 ? Uri.UnescapeDataString(parts[1].Replace('+', ' ')) : "");
            }
            return result;
        }

        private static Result Ok(object body) => new Result { Code = 200, Body = body };

        private static Result Created(object body) => new Result { Code = 201, Body = body };

        private static Result NoContent() => new Result { Code = 204 };

        private static Result Error(int code, string message) => new Result { Code = code, Body = new { message } };

        private static byte[] Gunzip(byte[] data)
        {
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }

        private static byte[] Gzip(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                    gzip.Write(data, 0, data.Length);
                return output.ToArray();
            }
        }

        #endregion
    }
}
