// Stands in for the cloud server's storage: the users given at the start, their projects and teams, and
// each project's collections, files with their bodies, reports, routes, instruments, filters, settings and network
// inventory, kept in memory while the stand-in runs.
using System;
using System.Collections.Generic;
using System.Linq;
using Brasazo.SorExaminer;
using Brasazo.SorExaminer.OtdrDataFormat;
using Fiberizer.Dal.Utils;
using FiberizerApi.DAL.Models.FileType;
using FiberizerApi.Shared;
using FiberizerApi.Shared.Models;
using FiberizerShared;
using FiberizerShared.Filter;
using FiberizerWeb.FiberizerWebDataOperationsService;
using InventoryProj.Common.PCL.Models;
using InventoryProj.Common.PCL.Models.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FiberizerCloud
{
    /// <summary>
    /// Keeps users, projects and their contents in static in-memory lists, with public methods
    /// taking the shared Sync lock before touching them. A CloudProject holds one project's
    /// collections, files, relation tuples and other lists, and a StoredFile pairs the API metadata
    /// of a file with its bytes, its collection and an Order number. AddFile picks the metadata
    /// type from the lowercased extension, reads SOR details when the type is sor, replaces any
    /// file with the same id, and stamps Order from the project's NextOrder, which Query falls back
    /// to when no sort is given. Copying, bidirectional uploads and derived files all go through
    /// AddFile, and DeleteFiles also drops relations touching the deleted ids.
    /// </summary>
    public class StoredFile
    {
        public ApiFile Meta { get; set; }
        public byte[] Body { get; set; }
        public Guid? CollectionId { get; set; }
        public Guid? ReportId { get; set; }
        public Guid? RouteId { get; set; }
        public int Order { get; set; }
        public string OpticalModuleSerialNumber { get; set; }
        public string OtdrMainframeId { get; set; }
    }

    public class CloudProject
    {
        public ApiProject Project { get; set; }
        public List<ApiCollection> Collections { get; } = new List<ApiCollection>();
        public List<StoredFile> Files { get; } = new List<StoredFile>();
        // Relations between files (type, left file id, right file id), as the local database's Relations.
        public List<Tuple<RelationType, Guid, Guid>> Relations { get; } = new List<Tuple<RelationType, Guid, Guid>>();
        public List<ApiReport> Reports { get; } = new List<ApiReport>();
        public Dictionary<Guid, byte[]> ReportBodies { get; } = new Dictionary<Guid, byte[]>();
        public List<ApiRoute> Routes { get; } = new List<ApiRoute>();
        public List<ApiRouteCollection> RouteCollections { get; } = new List<ApiRouteCollection>();
        public List<ApiOtdr> Otdrs { get; } = new List<ApiOtdr>();
        public List<ApiRtu> Rtus { get; } = new List<ApiRtu>();
        public List<JObject> NetRoutes { get; } = new List<JObject>();
        public List<JObject> FiberTypes { get; } = new List<JObject>();
        public List<Filter> Filters { get; } = new List<Filter>();
        // The ODF types are the server's (the client adds none): 24 ports of three connectors.
        public Infrastructure Infrastructure { get; set; } = new Infrastructure { Graph = new Graph(), Prototypes = new Prototypes
        {
            OdfTypes = new[] { OpticalConnectorType.FcUpc, OpticalConnectorType.ScUpc, OpticalConnectorType.ScApc }
                .Select(c => new OdfType { Id = Guid.NewGuid(), Name = "ODF 24 " + c, DefaultOpticalConnectorType = c }.Initialize(24)).ToDictionary(t => t.Id)
        } };
        public JToken Settings { get; set; }
        public int NextOrder { get; set; }
    }

    public static class CloudData
    {
        public static readonly object Sync = new object();
        private static readonly Dictionary<string, string> Users = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<CloudProject> Projects = new List<CloudProject>();

        // The users' settings, as PUT settings sends them.
        public static readonly Dictionary<string, JToken> UserSettings = new Dictionary<string, JToken>(StringComparer.OrdinalIgnoreCase);

        public static void AddUser(string email, string password)
        {
            lock (Sync)
                Users[email] = password;
        }

        // The user whose Basic "email:password" this is, or null.
        public static string Authenticate(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                return null;
            string pair;
            try
            {
                pair = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }
            var colon = pair.IndexOf(':');
            if (colon < 0)
                return null;
            var email = pair.Substring(0, colon);
            lock (Sync)
                return Users.TryGetValue(email, out var password) && password == pair.Substring(colon + 1) ? Users.Keys.First(k => string.Equals(k, email, StringComparison.OrdinalIgnoreCase)) : null;
        }

        // The user's projects; a user without one gets the default project.
        public static List<CloudProject> GetProjects(string user)
        {
            lock (Sync)
            {
                var mine = Projects.Where(p => IsMember(p, user)).ToList();
                if (!mine.Any(p => p.Project.IsDefault && p.Project.Team[0].UserName.Equals(user, StringComparison.OrdinalIgnoreCase)))
                    mine.Insert(0, AddProject(user, "Default", true));
                return mine;
            }
        }

        public static CloudProject AddProject(string user, string name, bool isDefault = false)
        {
            lock (Sync)
            {
                var project = new CloudProject
                {
                    Project = new ApiProject
                    {
                        Id = Guid.NewGuid(),
                        Name = name,
                        CreationDate = DateTime.UtcNow,
                        IsDefault = isDefault,
                        Team = new List<ApiProjectTeamMember> { new ApiProjectTeamMember { UserName = user, Role = ApiUserRole.Owner } }
                    }
                };
                Projects.Add(project);
                return project;
            }
        }

        public static void RemoveProject(Guid projectId)
        {
            lock (Sync)
                Projects.RemoveAll(p => p.Project.Id == projectId);
        }

        // The project, if the user is on its team.
        public static CloudProject FindProject(Guid projectId, string user)
        {
            lock (Sync)
                return Projects.FirstOrDefault(p => p.Project.Id == projectId && (user == null || IsMember(p, user)));
        }

        private static bool IsMember(CloudProject project, string user)
        {
            return project.Project.Team.Any(m => string.Equals(m.UserName, user, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsUser(string email)
        {
            lock (Sync)
                return Users.ContainsKey(email);
        }

        // Clears the project's data (its reset), keeping the project and its team.
        public static void Reset(CloudProject project)
        {
            lock (Sync)
            {
                project.Collections.Clear();
                project.Files.Clear();
                project.Relations.Clear();
                project.Reports.Clear();
                project.Routes.Clear();
                project.RouteCollections.Clear();
                project.Otdrs.Clear();
                project.Rtus.Clear();
                project.NetRoutes.Clear();
                project.FiberTypes.Clear();
                project.Filters.Clear();
            }
        }

        #region Collections

        public static ApiCollection AddCollection(CloudProject project, string name, Guid? parentId)
        {
            lock (Sync)
            {
                var collection = new ApiCollection { Id = Guid.NewGuid(), Name = name, ParentId = parentId };
                project.Collections.Add(collection);
                return Describe(project, collection, false);
            }
        }

        // A copy of the collection with its parents (root first) and its children (their whole tree if asked).
        public static ApiCollection Describe(CloudProject project, ApiCollection collection, bool tree)
        {
            lock (Sync)
            {
                var parents = new List<ApiCollection>();
                for (var parentId = collection.ParentId; parentId != null;)
                {
                    var parent = project.Collections.FirstOrDefault(c => c.Id == parentId);
                    if (parent == null)
                        break;
                    parents.Insert(0, new ApiCollection { Id = parent.Id, Name = parent.Name, ParentId = parent.ParentId });
                    parentId = parent.ParentId;
                }
                return new ApiCollection
                {
                    Id = collection.Id,
                    Name = collection.Name,
                    ParentId = collection.ParentId,
                    Parents = parents,
                    Children = project.Collections.Where(c => c.ParentId == collection.Id)
                        .Select(c => tree ? Describe(project, c, true) : new ApiCollection { Id = c.Id, Name = c.Name, ParentId = c.ParentId })
                        .ToList()
                };
            }
        }

        public static List<ApiCollection> GetCollections(CloudProject project, Guid? parentId, bool tree)
        {
            lock (Sync)
                return project.Collections.Where(c => c.ParentId == parentId).OrderBy(c => c.Name).Select(c => Describe(project, c, tree)).ToList();
        }

        // Deletes the collection, the collections under it and their files.
        public static void DeleteCollection(CloudProject project, Guid collectionId)
        {
            lock (Sync)
            {
                foreach (var child in project.Collections.Where(c => c.ParentId == collectionId).ToList())
                    DeleteCollection(project, child.Id);
                project.Collections.RemoveAll(c => c.Id == collectionId);
                project.Files.RemoveAll(f => f.CollectionId == collectionId);
            }
        }

        #endregion

        #region Files

        // A file saved at the root of the project's files (the TL1 hub's measurements); its id.
        public static Guid AddFile(Guid projectId, string name, byte[] body)
        {
            var project = FindProject(projectId, null) ?? throw new ArgumentException("No project " + projectId);
            return AddFile(project, null, System.IO.Path.GetFileNameWithoutExtension(name), System.IO.Path.GetExtension(name), body, null).Meta.Id;
        }

        // Keeps the file (name without extension, extension) under the collection (null: the root).
        public static StoredFile AddFile(CloudProject project, Guid? collectionId, string name, string extension, byte[] body, Guid? id)
        {
            var type = extension.TrimStart('.').AdjustAlternateExt().ToLowerInvariant();
            ApiFile meta;
            switch (type)
            {
                case "sor":
                    meta = new ApiSorFile { IsForeign = false };
                    break;
                case "cableinstance":
                    meta = new ApiCableInstanceFile();
                    break;
                case "jpg":
                    meta = new ApiFiberscopeFile();
                    break;
                default:
                    meta = new ApiFile();
                    break;
            }
            meta.Id = id ?? Guid.NewGuid();
            meta.Type = type;
            meta.Name = name;
            meta.LastModifiedDate = DateTime.UtcNow;
            var file = new StoredFile { Meta = meta, Body = body, CollectionId = collectionId };
            if (meta is ApiSorFile sorFile)
                ReadSor(file, sorFile);
            lock (Sync)
            {
                project.Files.RemoveAll(f => f.Meta.Id == meta.Id);
                file.Order = project.NextOrder++;
                project.Files.Add(file);
                return file;
            }
        }

        // What the local database reads from a SOR when it is added (ODataInterceptors.OnSorFileAdded): wavelength, the
        // OTDR, whether it is a foreign device's, the GPS position.
        private static void ReadSor(StoredFile file, ApiSorFile sorFile)
        {
            OtdrDataKnownBlocks sorData;
            try
            {
                sorData = file.Body.ToSorData();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Not a SOR " + sorFile.Name + ": " + e.Message);
                return;
            }
            sorFile.NominalWavelenght = Convert.ToInt32(sorData.GeneralParameters.NominalWavelength);
            sorFile.IsForeign = !sorData.IsTheSorDataFromOurDevices();
            file.OpticalModuleSerialNumber = sorData.SupplierParameters?.OpticalModuleSerialNumber;
            file.OtdrMainframeId = sorData.SupplierParameters?.OtdrMainframeId;
            var gps = sorData.GetSorGeoLocation();
            if (gps != null)
                sorFile.Location = new ApiGpsLocation { Latitude = (double)gps.Latitude.ToDecimal(), Longitude = (double)gps.Longitude.ToDecimal() };
        }

        // The child collection of that name, made if missing (FilesRepository.GetOrAddTagOnCurrentLevel).
        public static ApiCollection GetOrAddCollection(CloudProject project, string name, Guid? parentId, List<ApiCollection> added)
        {
            lock (Sync)
            {
                var collection = project.Collections.FirstOrDefault(c => c.ParentId == parentId && c.Name == name);
                if (collection != null)
                    return collection;
                collection = new ApiCollection { Id = Guid.NewGuid(), Name = name, ParentId = parentId };
                project.Collections.Add(collection);
                added.Add(collection);
                return collection;
            }
        }

        // Bidirectional pairs as FilesRepository.UploadBidirFiles keeps them: collections AB and BA, under each a collection
        // per wavelength ("1550nm"), the traces' directions set, the pair related as Bidir.
        public static UploadBidirFilesResult UploadBidirFiles(CloudProject project, Guid? collectionId, List<UploadBidirFileModel> bidirFiles)
        {
            var added = new List<ApiCollection>();
            var result = new UploadBidirFilesResult();
            var ab = GetOrAddCollection(project, "AB", collectionId, added);
            var ba = GetOrAddCollection(project, "BA", collectionId, added);
            foreach (var bidirFile in bidirFiles)
            {
                try
                {
                    StoredFile Upload(UploadFileModel model, MeasurementDirection direction, Guid parentId, out Guid wavelengthCollection)
                    {
                        var sorData = ZipUtility.Unzip(model.ZippedData).ToSorData();
                        sorData.IitParameters.MeasurementDirection = direction;
                        wavelengthCollection = GetOrAddCollection(project, sorData.GeneralParameters.NominalWavelength + "nm", parentId, added).Id;
                        return AddFile(project, wavelengthCollection, model.Name, model.Extension, sorData.ToBytes(), model.Id == Guid.Empty ? (Guid?)null : model.Id);
                    }
                    var abFile = Upload(bidirFile.AB, MeasurementDirection.AB, ab.Id, out var abWavelength);
                    var baFile = Upload(bidirFile.BA, MeasurementDirection.BA, ba.Id, out _);
                    lock (Sync)
                        project.Relations.Add(Tuple.Create(RelationType.Bidir, abFile.Meta.Id, baFile.Meta.Id));
                    result.FirstAbWavelenCollection = result.FirstAbWavelenCollection ?? abWavelength;
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Cannot upload bidir " + bidirFile.AB?.FullName() + ": " + e.Message);
                    result.SkippedFiles.Add(new SkippedFile(bidirFile));
                }
            }
            result.UploadedApiCollectionsJson = JsonConvert.SerializeObject(added.Select(c => Describe(project, c, false)).ToList(), JsonSettings.SerializerSettings);
            return result;
        }

        public static StoredFile FindFile(CloudProject project, Guid fileId)
        {
            lock (Sync)
                return project.Files.FirstOrDefault(f => f.Meta.Id == fileId);
        }

        // The file as the API gives it, with its collection and its relations (as MappingExtensions.IncludeRelations:
        // LeftRel where it is on the right, with the file on the left; RightRel the other way) if asked.
        public static ApiFile Describe(CloudProject project, StoredFile file, bool includeCollection, bool includeRelations = false)
        {
            var meta = file.Meta;
            if (!includeCollection && !includeRelations)
                return meta;
            var copy = (ApiFile)Activator.CreateInstance(meta.GetType());
            foreach (var property in meta.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite))
                property.SetValue(copy, property.GetValue(meta));
            lock (Sync)
            {
                var collection = includeCollection ? project.Collections.FirstOrDefault(c => c.Id == file.CollectionId) : null;
                copy.Collection = collection == null ? null : Describe(project, collection, false);
                if (!includeRelations)
                    return copy;
                List<ApiRelation> Related(Func<Tuple<RelationType, Guid, Guid>, bool> side, Func<Tuple<RelationType, Guid, Guid>, Guid> other)
                {
                    var related = project.Relations.Where(side)
                        .Select(r => new ApiRelation { Type = (byte)r.Item1, File = project.Files.FirstOrDefault(f => f.Meta.Id == other(r))?.Meta })
                        .Where(r => r.File != null).ToList();
                    return related.Count > 0 ? related : null;
                }
                copy.LeftRel = Related(r => r.Item3 == meta.Id, r => r.Item2);
                copy.RightRel = Related(r => r.Item2 == meta.Id, r => r.Item3);
            }
            return copy;
        }

        // A file made from others (compare-many, link map): kept with its relations to them.
        public static Guid AddDerivedFile(CloudProject project, Guid? collectionId, string name, string type, byte[] body, RelationType relation, IEnumerable<Guid> sources)
        {
            var file = AddFile(project, collectionId, name, type, body, null);
            lock (Sync)
                project.Relations.AddRange(sources.Select(id => Tuple.Create(relation, file.Meta.Id, id)));
            return file.Meta.Id;
        }

        // The files that pass the filter, of the given types (none: all), sorted as asked ("+name,-lastModifiedDate";
        // none: upload order).
        public static List<StoredFile> Query(CloudProject project, Func<StoredFile, bool> filter, string[] types, string sort)
        {
            lock (Sync)
            {
                IEnumerable<StoredFile> files = project.Files.Where(filter);
                if (types != null && types.Length > 0)
                    files = files.Where(f => types.Contains(f.Meta.Type, StringComparer.OrdinalIgnoreCase));
                IOrderedEnumerable<StoredFile> ordered = null;
                foreach (var key in (sort ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(k => k.Trim()))
                {
                    var name = key.TrimStart('+', '-', ' ');
                    var descending = key.StartsWith("-") || name.EndsWith(" desc", StringComparison.OrdinalIgnoreCase);
                    if (name.EndsWith(" desc", StringComparison.OrdinalIgnoreCase))
                        name = name.Substring(0, name.Length - 5).Trim();
                    Func<StoredFile, IComparable> by;
                    if (name.Equals("lastModifiedDate", StringComparison.OrdinalIgnoreCase) || name.Equals("lastModified", StringComparison.OrdinalIgnoreCase))
                        by = f => f.Meta.LastModifiedDate;
                    else if (name.Equals("type", StringComparison.OrdinalIgnoreCase))
                        by = f => f.Meta.Type;
                    else
                        by = f => f.Meta.Name;
                    ordered = ordered == null
                        ? (descending ? files.OrderByDescending(by) : files.OrderBy(by))
                        : (descending ? ordered.ThenByDescending(by) : ordered.ThenBy(by));
                }
                return (ordered ?? files.OrderBy(f => f.Order)).ToList();
            }
        }

        // The local store's order string ("Type DESC,Name") as the REST sort ("-Type,+Name").
        public static string OrderStringToSort(string orderString)
        {
            return string.Join(",", (orderString ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Trim()).Select(p => p.EndsWith(" desc", StringComparison.OrdinalIgnoreCase) ? "-" + p.Substring(0, p.Length - 5).Trim() : "+" + p));
        }

        // Copies files and collections (with what is under them) of a project into a collection (null: the root) of
        // another or the same project, under new ids.
        public static ApiCopyResult Copy(CloudProject from, CloudProject to, ApiCopy copy)
        {
            lock (Sync)
            {
                StoredFile CopyFile(StoredFile file, Guid? collectionId)
                {
                    var copied = AddFile(to, collectionId, file.Meta.Name, file.Meta.Type, file.Body, null);
                    copied.Meta.UiParameters = file.Meta.UiParameters;
                    return copied;
                }
                ApiCollection CopyCollection(ApiCollection collection, Guid? parentId)
                {
                    var copied = new ApiCollection { Id = Guid.NewGuid(), Name = collection.Name, ParentId = parentId };
                    to.Collections.Add(copied);
                    foreach (var file in from.Files.Where(f => f.CollectionId == collection.Id).ToList())
                        CopyFile(file, copied.Id);
                    foreach (var child in from.Collections.Where(c => c.ParentId == collection.Id).ToList())
                        CopyCollection(child, copied.Id);
                    return copied;
                }
                return new ApiCopyResult
                {
                    Collections = (copy.FromCollections ?? new List<Guid>())
                        .Select(id => from.Collections.FirstOrDefault(c => c.Id == id)).Where(c => c != null).ToList()
                        .Select(c => Describe(to, CopyCollection(c, copy.ToCollection), true)).ToList(),
                    Files = (copy.FromFiles ?? new List<Guid>())
                        .Select(id => from.Files.FirstOrDefault(f => f.Meta.Id == id)).Where(f => f != null).ToList()
                        .Select(f => CopyFile(f, copy.ToCollection).Meta).ToList()
                };
            }
        }

        public static void DeleteFiles(CloudProject project, IEnumerable<Guid> fileIds)
        {
            var ids = new HashSet<Guid>(fileIds);
            lock (Sync)
            {
                project.Files.RemoveAll(f => ids.Contains(f.Meta.Id));
                project.Relations.RemoveAll(r => ids.Contains(r.Item2) || ids.Contains(r.Item3));
            }
        }

        #endregion
    }
}
