/*
 * Converts data-layer entities (files, tags, routes, OTDRs, RTUs, reports, accounts, fiber and ODF
 * types, search and copy results) into the Api* models returned by the web API, through extension
 * methods. Collection overloads wrap the single-item mappers in lazy LINQ Select calls, so mapping
 * runs only when the result is enumerated and runs again on each enumeration. Optional parts of
 * the output are chosen by includer objects; when an includer is null, only the base fields are
 * filled. File mapping is recursive: ToApiFile picks a subtype, FillAndReturnApiFile adds the
 * shared fields, and the relation and other-end helpers call ToApiFile again with a narrower
 * includer so the recursion stops after one level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FiberizerApi.DAL.Entities.UserNetwork;
using FiberizerApi.DAL.Entities.UserNetwork2;
using FiberizerApi.Shared.Models;
using FiberizerWeb.Site.DataAccessLayer.Entities;
using Brasazo.FiberizerModel;
using Fiberizer.Dal.Entities;
using FiberizerApi.DAL.Models.FileType;
using Fiberizer.Dal.Models;
using static Fiberizer.Dal.OperationRepository;
using Newtonsoft.Json;
using Fiberizer.Common;
using FiberizerShared;
using FiberizerShared.ReportGenerator;
using InventoryProj.Common.PCL.Utils;

namespace FiberizerApi.Site.Infrastracture
{
    public static class MappingExtensions
    {
        /// <summary>
        /// Each file is mapped with the same includer; a null includer yields base fields only.
        /// </summary>
        public static IEnumerable<ApiFile> ToApiFiles(this IEnumerable<File> files, FileIncluder includer)
        {
            return files.Select(file => file.ToApiFile(includer));
        }

        /// <summary>
        /// Runs in two stages: the inline function builds the subtype-specific object, and
        /// FillAndReturnApiFile then sets Id, Type, Name, LastModifiedDate and the includer-driven
        /// parts on it.
        /// </summary>
        public static ApiFile ToApiFile(this File file, FileIncluder includer = null)
        {
            // The immediately invoked function tests the runtime type in order and returns from
            // the first match, so a file matching several patterns is mapped by the earliest
            // branch. Anything that matches none becomes a plain ApiFile.
            ApiFile result = new Func<ApiFile>(() =>
            {
                if (file is SorFile sorFile)
                {
                    var apiSorFile = new ApiSorFile
                    {
                        CableId = sorFile.CableId,
                        LocationId = sorFile.LocationId,
                        NominalWavelenght = Convert.ToInt32(sorFile.NominalWaveLength)
                    };
                    // IsForeign is copied only when asked for, so it keeps its default value
                    // otherwise.
                    if (includer != null && includer.Foreign)
                    {
                        apiSorFile.IsForeign = sorFile.IsForeign;
                    }
                    if (includer != null && includer.OtherEnd)
                    {
                        // The nested includer copies only Foreign, UiParameters and Location and
                        // does not set OtherEnd, Relations or Collection, so the paired file does
                        // not pull in its own pair or relations and the recursion ends there.
                        IncludeOtherEnd(apiSorFile, file, new FileIncluder { Foreign = includer.Foreign, UiParameters = includer.UiParameters, Location = includer.Location});
                    }
                    if (includer != null && includer.Location)
                    {
                        // A location is emitted when either coordinate exists; a missing one
                        // becomes 0, so a latitude of 12.5 with no longitude gives (12.5, 0).
                        if (sorFile.GpsLatitude.HasValue || sorFile.GpsLongitude.HasValue)
                        {
                            apiSorFile.Location = new ApiGpsLocation
                            {
                                Latitude = sorFile.GpsLatitude.GetValueOrDefault(),
                                Longitude = sorFile.GpsLongitude.GetValueOrDefault()
                            };
                        }
                    }

                    return apiSorFile;
                }
                else if (file is CableInstanceFile cableInstanceFile)
                {
                    return new ApiCableInstanceFile
                    {
                        ProtoCableId = cableInstanceFile.ProtoCableId
                    };
                }
                else if (file is FiberscopeFile fiberscopeFile)
                {
                    // A null MpoIndex maps to 0.
                    return new ApiFiberscopeFile
                    {
                        MpoIndex = fiberscopeFile.MpoIndex.GetValueOrDefault()
                    };
                }

                return new ApiFile();
            })();

            return FillAndReturnApiFile(result, file, includer);
        }

        /// <summary>
        /// Shared by every branch of ToApiFile. It sets the common fields on the object it receives
        /// and returns that same instance.
        /// </summary>
        private static ApiFile FillAndReturnApiFile(ApiFile apiFile, File file, FileIncluder includer)
        {
            apiFile.Id = file.Id;
            // The type string comes from the entity's file type, so it follows the entity class
            // rather than anything chosen in ToApiFile.
            apiFile.Type = file.ToFileType().ToTypeString();
            apiFile.Name = file.Name;
            apiFile.LastModifiedDate = file.LastModified;

            if (includer != null)
            {
                if (includer.UiParameters)
                {
                    apiFile.UiParameters = file.UiParameters;
                }
                if (includer.Relations)
                {
                    // Related files are mapped with only Foreign and UiParameters set, so their
                    // own relations, collections and other ends are not expanded.
                    IncludeRelations(apiFile, file, new FileIncluder { Foreign = includer.Foreign, UiParameters = includer.UiParameters });
                }
                if (includer.Collection)
                {
                    IncludeCollection(apiFile, file);
                }
            }

            return apiFile;
        }

        /// <summary>
        /// Lazy wrapper over ToApiFileSearch for search hits.
        /// </summary>
        public static IEnumerable<ApiFileSearch> ToApiFilesSearch(this IEnumerable<FileSearch> files)
        {
            return files.Select(file => file.ToApiFileSearch());
        }

        public static ApiFileSearch ToApiFileSearch(this FileSearch file)
        {
            return new ApiFileSearch
            {
                Id = file.Id,
                Name = file.Name,
                ParentId = file.ParentId,
                Type = file.ToFileType().ToTypeString(),
                Path = FixFilePath(file.Name, file.ToFileType().ToTypeString(), file.Path)
            };
        }

        /// <summary>
        /// Joins the name and extension with a dot, lowercases the result, passes it to the
        /// string-taking TrimEnd, and then strips trailing backslashes. With name "A" and extension
        /// "x", the string passed in is "a.x".
        /// </summary>
        public static string FixFilePath(string name, string extension, string path)
        {
            var fileUrl = name + '.' + extension;
            return path.TrimEnd(fileUrl.ToLowerInvariant()).TrimEnd('\\');
        }

        /// <summary>
        /// Nothing is set when the file has no parent tag, so Collection stays at its default.
        /// </summary>
        private static void IncludeCollection(ApiFile apiFile, File file)
        {
            if (file.ParentTag != null)
                apiFile.Collection = file.ParentTag.ToApiCollection();
        }

        /// <summary>
        /// Left and right lists are built separately, and each is set only when its source has at
        /// least one relation. Each related file is mapped through ToApiFile with the given
        /// includer.
        /// </summary>
        private static void IncludeRelations(ApiFile apiFile, File file, FileIncluder includer)
        {
            if (file.LeftRelations != null && file.LeftRelations.Count > 0)
            {
                apiFile.LeftRel = file.LeftRelations.Select(rel =>
                    new ApiRelation
                    {
                        Type = rel.Type,
                        File = rel.LeftFile.ToApiFile(includer)
                    }).ToList();
            }
            if (file.RightRelations != null && file.RightRelations.Count > 0)
            {
                apiFile.RightRel = file.RightRelations.Select(rel =>
                    new ApiRelation
                    {
                        Type = rel.Type,
                        File = rel.RightFile.ToApiFile(includer)
                    }).ToList();
            }
        }

        /// <summary>
        /// Looks for a ChainEndPair relation on each side. SingleOrDefault throws
        /// InvalidOperationException if one side holds more than one such relation.
        /// </summary>
        private static void IncludeOtherEnd(ApiSorFile apiSorFile, File file, FileIncluder includer)
        {
            if (file.LeftRelations != null && file.LeftRelations.Count > 0)
            {
                // A pair found on the left side means this file is the B end, so isAB is set to
                // false.
                var rel = file.LeftRelations.SingleOrDefault(x => x.Type == (byte)RelationType.ChainEndPair);
                if (rel != null)
                {
                    apiSorFile.isAB = false;
                    // The cast throws InvalidCastException if the paired file is not a SorFile,
                    // because ToApiFile would then return another type.
                    apiSorFile.OtherEnd = (ApiSorFile)rel.LeftFile.ToApiFile(includer);
                }
            }

            // The right side is checked last, so when both sides hold a pair the right one wins
            // and isAB ends up true.
            if (file.RightRelations != null && file.RightRelations.Count > 0)
            {
                var rel = file.RightRelations.SingleOrDefault(x => x.Type == (byte)RelationType.ChainEndPair);
                if (rel != null)
                {
                    apiSorFile.isAB = true;
                    apiSorFile.OtherEnd = (ApiSorFile)rel.RightFile.ToApiFile(includer);
                }
            }
        }

        /// <summary>
        /// Roots are the tags with no ParentTag_Id, and each one is expanded into its full subtree.
        /// The root level keeps its input order.
        /// </summary>
        public static IEnumerable<ApiCollection> ToRootApiCollectionsTree(this IEnumerable<Tag> collections)
        {
            return collections
                .Where(x => !x.ParentTag_Id.HasValue)
                .Select(collection => collection.ToApiCollectionTree());
        }

        /// <summary>
        /// Returns the subtrees of this tag's children, and an empty sequence when ChildTags is
        /// null. This level is not sorted, unlike the children inside ToApiCollectionTree.
        /// </summary>
        public static IEnumerable<ApiCollection> ToRootApiCollectionsTree(this Tag collection)
        {
            return collection.ChildTags?.Select(x => x.ToApiCollectionTree()) ?? Enumerable.Empty<ApiCollection>();
        }

        /// <summary>
        /// Parents keep the order of the list passed in and are mapped flat, without children.
        /// </summary>
        public static ApiCollection ToApiCollectionWithParents(this Tag collection, List<FiberizerWeb.Site.DataAccessLayer.Entities.Tag> parents)
        {
            var apiCollection = collection.ToApiCollection();
            var apiParents = parents.ToApiCollections().ToList();
            apiCollection.Parents = apiParents;
            return apiCollection;
        }

        /// <summary>
        /// Recursion follows ChildTags down to the leaves, so the tag graph has to be acyclic.
        /// ParentId is not set on tree nodes.
        /// </summary>
        public static ApiCollection ToApiCollectionTree(this Tag collection)
        {
            var result = new ApiCollection
            {
                Id = collection.Id,
                Name = collection.Name
            };

            if (collection.ChildTags != null && collection.ChildTags.Count > 0)
            {
                // Sibling nodes are ordered by the key that NaturalSortEncoder.Encode builds from
                // each name, after their own subtrees have been built.
                result.Children = collection.ChildTags.Select(x => x.ToApiCollectionTree()).OrderBy(x => NaturalSortEncoder.Encode(x.Name)).ToList();
            }

            return result;
        }

        /// <summary>
        /// Lazy flat mapping of tags to ApiCollection without children.
        /// </summary>
        public static IEnumerable<ApiCollection> ToApiCollections(
            this IEnumerable<Tag> collections,
            CollectionIncluder includer = null)
        {
            return collections.Select(collection => collection.ToApiCollection(includer));
        }

        /// <summary>
        /// Copies only Id, Name and ParentId, giving a flat node whose position in the tree is
        /// carried by ParentId.
        /// </summary>
        public static ApiCollection ToApiCollection(
            this Tag collection,
            CollectionIncluder includer = null)
        {
            return new ApiCollection
            {
                Id = collection.Id,
                Name = collection.Name,
                ParentId = collection.ParentTag_Id
            };
        }

        public static IEnumerable<ApiCollectionSearch> ToApiCollectionsSearch(this IEnumerable<CollectionSearch> collections)
        {
            return collections.Select(collection => collection.ToApiCollectionSearch());
        }

        /// <summary>
        /// The path is trimmed of the collection's own name so that only its parent path is left.
        /// </summary>
        public static ApiCollectionSearch ToApiCollectionSearch(this CollectionSearch collection)
        {
            return new ApiCollectionSearch
            {
                Id = collection.Id,
                Name = collection.Name,
                ParentId = collection.ParentId,
                Path = FixCollectionPath(collection.Name, collection.Path)
            };
        }

        /// <summary>
        /// Same steps as FixFilePath without an extension: the lowercased name goes to the
        /// string-taking TrimEnd, and then trailing backslashes are removed.
        /// </summary>
        public static string FixCollectionPath(string name, string path)
        {
            return path.TrimEnd(name.ToLowerInvariant()).TrimEnd('\\');
        }

        /// <summary>
        /// Null lists in the source leave the matching result lists unset instead of empty.
        /// </summary>
        public static ApiCopyResult ToApiCopyResult(this CopyResult copyResult)
        {
            var result = new ApiCopyResult();

            if (copyResult.Files != null)
            {
                result.Files =
                    copyResult.Files.ToApiFiles(new FileIncluder {Foreign = true}).ToList();
            }

            if (copyResult.FlattenedCollection != null)
            {
                result.Collections = copyResult.FlattenedCollection.ToApiCollections().ToList();
            }

            return result;
        }

        /// <summary>
        /// Same root selection as the tag tree, but for route tags, which use ParentTagId.
        /// </summary>
        public static IEnumerable<ApiRouteCollection> ToRootApiRouteCollectionsTree(this IEnumerable<RouteTag> collections)
        {
            return collections
                .Where(x => !x.ParentTagId.HasValue)
                .Select(collection => collection.ToApiRouteCollectionTree());
        }

        /// <summary>
        /// Children are built recursively from Tags in their stored order, without sorting, and
        /// routes are reduced to their ids. Both lists stay unset when empty or null.
        /// </summary>
        public static ApiRouteCollection ToApiRouteCollectionTree(this RouteTag collection)
        {
            var result = new ApiRouteCollection
            {
                Id = collection.Id,
                Name = collection.Name
            };

            if (collection.Tags != null && collection.Tags.Count > 0)
            {
                result.Children =
                    collection.Tags.Select(x => x.ToApiRouteCollectionTree()).ToList();
            }
            if (collection.Routes != null && collection.Routes.Count > 0)
            {
                result.Routes = collection.Routes.Select(x => x.Id).ToList();
            }

            return result;
        }

        public static IEnumerable<ApiRouteCollection> ToApiRouteCollections(this IEnumerable<RouteTag> collections)
        {
            return collections.Select(collection => collection.ToApiRouteCollection());
        }

        /// <summary>
        /// Flat node that carries ParentId instead of children or routes.
        /// </summary>
        public static ApiRouteCollection ToApiRouteCollection(this RouteTag collection)
        {
            return new ApiRouteCollection
            {
                Id = collection.Id,
                Name = collection.Name,
                ParentId = collection.ParentTagId
            };
        }

        public static IEnumerable<ApiOtdr> ToApiOtdrs(this IEnumerable<Otdr> otdrs)
        {
            return otdrs.Select(otdr => otdr.ToApiOtdr());
        }

        /// <summary>
        /// Parameters, Lmaxs, Lress and Tps are stored as JSON text and parsed on every call;
        /// Newtonsoft throws on null or malformed text, so these columns have to hold valid JSON.
        /// </summary>
        public static ApiOtdr ToApiOtdr(this Otdr otdr)
        {
            var apiResult = new ApiOtdr
            {
                Id = otdr.Id,
                SupplierName = otdr.SupplierName,
                OpticalModuleSerialNumber = otdr.OpticalModuleSerialNumber,
                MainframeId = otdr.MainframeId,
                MaxNumberOfSamplingPoints = otdr.MaxNumberOfSamplingPoints,
                Parameters = JsonConvert.DeserializeObject<List<ApiOtdrParameters>>(otdr.Parameters),
                Lmaxs = JsonConvert.DeserializeObject<List<double>>(otdr.Lmaxs),
                Lress = JsonConvert.DeserializeObject<List<double>>(otdr.Lress),
                Tps = JsonConvert.DeserializeObject<List<int>>(otdr.Tps),
                DateOfPurchase = otdr.DateOfPurchase,
                IsReal = otdr.IsReal,
                CheckPeriodInMonths = otdr.CheckPeriodInMonths,
                SoftwareVersion = otdr.SoftwareVersion,
                InnerFiberLengthInMeters = otdr.InnerFiberLengthInMeters
            };

            // The TL1 block is optional. Without it Tl1ServiceParameters stays unset, and inside
            // it Server and OtdrConnection are each built only when their source section is
            // present.
            if (otdr.RealOtdrTl1ServiceParameters != null)
            {
                var tl1ServiceParameters = JsonConverterHelper.Deserialize<RealOtdrTl1ServiceParameters>(otdr.RealOtdrTl1ServiceParameters);
                apiResult.Tl1ServiceParameters = new ApiTl1ServiceParameters
                {
                    LmaxToResolutions = tl1ServiceParameters.LmaxToResolutions
                };
                if (tl1ServiceParameters.TraceClientParameters != null)
                {
                    apiResult.Tl1ServiceParameters.Server = new ApiTl1Server
                    {
                        Address = tl1ServiceParameters.TraceClientParameters.Address,
                        Port = tl1ServiceParameters.TraceClientParameters.Port
                    };
                }
                if (tl1ServiceParameters.ConnDevInitParameters != null)
                {
                    apiResult.Tl1ServiceParameters.OtdrConnection = new ApiTl1OtdrConnection
                    {
                        ConnectionType = tl1ServiceParameters.ConnDevInitParameters.ConnType,
                        PortNameOrHost = tl1ServiceParameters.ConnDevInitParameters.PortNameOrHost,
                        PortSpeedOrPortNumber = tl1ServiceParameters.ConnDevInitParameters.PortSpeedOrPortNumber
                    };
                }
            }

            return apiResult;
        }

        /// <summary>
        /// Every RTU is mapped with the same includer.
        /// </summary>
        public static IEnumerable<ApiRtu> ToApiRtus(this IEnumerable<Rtu> rtus, RtuIncluder includer)
        {
            return rtus.Select(rtu => rtu.ToApiRtu(includer));
        }

        /// <summary>
        /// LaserUnits is parsed from the MeasurementParameters JSON into a two-level dictionary
        /// keyed by strings. Connections and Ports are filled only when the includer asks for them
        /// and the entity's list is not null; otherwise they are null, not empty.
        /// </summary>
        public static ApiRtu ToApiRtu(this Rtu rtu, RtuIncluder includer = null)
        {
            return new ApiRtu
            {
                Id = rtu.Id,
                Name = rtu.Name,
                Address = rtu.Address,
                OpticalModuleSerialNumber = rtu.OpticalModuleSerialNumber,
                MainframeId = rtu.MainframeId,
                PortsCount = rtu.PortsCount,
                LaserUnits = JsonConverterHelper.Deserialize<Dictionary<string, Dictionary<string, ApiRtuLaserUnitSetting>>>(rtu.MeasurementParameters),
                Connections = (includer != null && (includer.Connections && rtu.Connections != null)) ? rtu.Connections.ToApiRtuConnections().ToList() : null,
                Ports = (includer != null && (includer.Ports && rtu.Ports != null) ? rtu.Ports.ToApiRtuPorts().ToList() : null),
                IsMonitoringEnabled = rtu.IsMonitoringEnabled
            };
        }

        /// <summary>
        /// Lazy mapping of a port list through ToApiPort.
        /// </summary>
        public static IEnumerable<ApiRtuPort> ToApiRtuPorts(this List<RtuPort> ports)
        {
            return ports.Select(port => port.ToApiPort());
        }

        public static IEnumerable<ApiRtuRouteConnection> ToApiRtuConnections(this List<RtuRouteConnection> connections)
        {
            return connections.Select(connection => connection.ToApiRtuRouteConnection());
        }

        /// <summary>
        /// Also used by ToApiRoute, so a route's connection has the same shape as an RTU's.
        /// </summary>
        public static ApiRtuRouteConnection ToApiRtuRouteConnection(this RtuRouteConnection connection)
        {
            return new ApiRtuRouteConnection
            {
                RtuId = connection.RtuId,
                RouteId = connection.RouteId,
                FiberNumber = connection.FiberNumber,
                InverseDirection = connection.InverseDirection,
                PortNumber = connection.PortNumber
            };
        }

        /// <summary>
        /// Copies state, period, the last success and failure values and the base SOR file id
        /// unchanged.
        /// </summary>
        public static ApiRtuPort ToApiPort(this RtuPort port)
        {
            return new ApiRtuPort
            {
                RtuId = port.RtuId,
                PortNumber = port.PortNumber,
                State = port.State,
                Period = port.Period,
                LastSucceeded = port.LastSucceeded,
                LastFailed = port.LastFailed,
                BaseSorFileId = port.BaseSorFileId
            };
        }

        /// <summary>
        /// Sorted by Name before mapping, so callers receive templates in name order.
        /// </summary>
        public static IEnumerable<ApiReport> ToApiReports(this IEnumerable<ReportTemplate> reports)
        {
            return reports.OrderBy(r => r.Name).Select(r => r.ToApiReport());
        }

        /// <summary>
        /// Same ordering as the ReportTemplate overload, for built-in templates.
        /// </summary>
        public static IEnumerable<ApiReport> ToApiReports(this IEnumerable<DefaultReportTemplate> reports)
        {
            return reports.OrderBy(r => r.Name).Select(r => r.ToApiReport());
        }

        public static ApiReport ToApiReport(this ReportTemplate report)
        {
            return new ApiReport
            {
                Id = report.Id,
                Name = report.Name,
                ReportType = (ApiReportType)report.TemplateType
            };
        }

        /// <summary>
        /// Unlike the ReportTemplate overload, this one also fills Locale and Version and marks the
        /// template with IsDefault true.
        /// </summary>
        public static ApiReport ToApiReport(this DefaultReportTemplate report)
        {
            return new ApiReport
            {
                Id = report.Id,
                Name = report.Name,
                ReportType = (ApiReportType)report.TemplateType,
                Locale = report.Locale,
                Version = report.Version,
                IsDefault = true
            };
        }

        /// <summary>
        /// Both Fields and Sets have to be non-null, because Select throws ArgumentNullException on
        /// a null source.
        /// </summary>
        public static ApiReportSettings ToApiReportSettings(this ReportSettings reportSettings)
        {
            return new ApiReportSettings
            {
                Fields = reportSettings.Fields.Select(field => field.ToApiDynamicField()).ToList(),
                Sets = reportSettings.Sets.Select(set => set.ToApiDynamicSets()).ToList()
            };
        }

        public static ApiDynamicField ToApiDynamicField(this DynamicField field)
        {
            return new ApiDynamicField
            {
                Description = field.Description,
                Name = field.Name,
                Type = field.Type
            };
        }

        public static ApiDynamicFieldSet ToApiDynamicSets(this DynamicFieldSet set)
        {
            return new ApiDynamicFieldSet
            {
                Id = set.Id,
                Name = set.Name,
                Values = (Dictionary<string, object>)set.Values
            };
        }

        public static IEnumerable<ApiProject> ToApiUserProjects(this IEnumerable<UserAccount> userAccounts)
        {
            return userAccounts.Select(userAccount => userAccount.ToApiUserProject());
        }

        /// <summary>
        /// Reads through the Account navigation, so Account and its UserAccounts, each with User,
        /// must be loaded or a NullReferenceException follows.
        /// </summary>
        public static ApiProject ToApiUserProject(this UserAccount userAccount)
        {
            return new ApiProject
            {
                Id = userAccount.AccountId,
                Name = userAccount.Account.Name,
                CreationDate = userAccount.Account.CreationDate,
                IsDefault = userAccount.IsDefault,
                Team = userAccount.Account.GetProjectTeam()
            };
        }

        /// <summary>
        /// Members are sorted by RoleType first and by user name within each role, so two users
        /// with the same role come out in alphabetical order.
        /// </summary>
        public static List<ApiProjectTeamMember> GetProjectTeam(this Account account)
        {
            return account.UserAccounts.OrderBy(x => x.RoleType).ThenBy(x => x.User.UserName).Select(ua => ua.ToApiProjectTeamMember()).ToList();
        }

        public static ApiProjectTeamMember ToApiProjectTeamMember(this UserAccount ua)
        {
            // The role is converted from RoleType by ToUserRole.
            return new ApiProjectTeamMember { UserName = ua.User.UserName, Role = ua.RoleType.ToUserRole() };
        }


        public static IEnumerable<ApiNetRoute> ToApiNetRoutes(this IEnumerable<NetRoute> netRoutes)
        {
            return netRoutes.Select(route => route.ToApiNetRoute());
        }

        /// <summary>
        /// BeforeRead is called on the source entity before Cables and EndLocations are read, so
        /// anything it sets on them is seen by these reads. The entity passed in is the one it is
        /// called on.
        /// </summary>
        public static ApiNetRoute ToApiNetRoute(this NetRoute netRoute)
        {
            netRoute.BeforeRead();

            return new ApiNetRoute
            {
                Id = netRoute.Id,
                Name = netRoute.Name,
                Path = netRoute.Cables,
                Locations = netRoute.EndLocations
            };
        }

        public static IEnumerable<ApiRoute> ToApiRoutes(this IEnumerable<Route> routes, RouteIncluder includer = null)
        {
            return routes.Select(route => route.ToApiRoute(includer));
        }

        /// <summary>
        /// With a null includer, only Id and the two end names are returned.
        /// </summary>
        public static ApiRoute ToApiRoute(this Route route, RouteIncluder includer)
        {
            var apiRoute = new ApiRoute
            {
                Id = route.Id,
                NameA = route.NameA,
                NameB = route.NameB
            };

            if (includer != null)
            {
                // Route tags are mapped flat, without children or routes.
                if (includer.Collections && route.Tags != null)
                {
                    apiRoute.Collections = route.Tags.ToApiRouteCollections().ToList();
                }
                if (includer.RtuConnections && route.Connection != null)
                {
                    apiRoute.Connection = route.Connection.ToApiRtuRouteConnection();
                }
            }

            return apiRoute;
        }

        public static IEnumerable<ApiOdfType> ToApiOdfTypes(this IEnumerable<OdfType> odfTypes)
        {
            return odfTypes.Select(odfType => odfType.ToApiOdfType());
        }

        public static ApiOdfType ToApiOdfType(this OdfType odfType)
        {
            return new ApiOdfType
            {
                Id = odfType.Id,
                Name = odfType.Name,
                PortCount = odfType.PortCount,
                Connector = odfType.Connector
            };
        }

        public static IEnumerable<ApiFiberType> ToApiFiberTypes(this IEnumerable<FiberType> fiberTypes)
        {
            return fiberTypes.Select(fiberType => fiberType.ToApiFiberType());
        }

        /// <summary>
        /// FiberParams may be null, and ToApiFiberParams turns that into an empty list.
        /// </summary>
        public static ApiFiberType ToApiFiberType(this FiberType fiberType)
        {
            return new ApiFiberType
            {
                Id = fiberType.Id,
                Name = fiberType.Name,
                Parameters = fiberType.FiberParams.ToApiFiberParams().ToList()
            };
        }

        /// <summary>
        /// Returns an empty sequence for null input, so callers can call ToList without a null
        /// check.
        /// </summary>
        public static IEnumerable<ApiFiberParam> ToApiFiberParams(this IEnumerable<FiberParam> fiberParams)
        {
            if (fiberParams == null)
            {
                return Enumerable.Empty<ApiFiberParam>();
            }

            return fiberParams.Select(x => new ApiFiberParam
            {
                Wavelength =  x.Wavelength,
                Attenuation = x.Attenuation,
                BackscatterCoeff = x.BackscatterCoeff,
                RefractiveIndex = x.RefractiveIndex
            });
        }

        /// <summary>
        /// Like ToApiCopyResult, a null list in the source leaves the matching result list unset.
        /// </summary>
        public static ApiSearchResult ToApiSearchResults(this SearchResult searchResult)
        {
            var result = new ApiSearchResult();
            if (searchResult.Files != null)
            {
                result.Files = searchResult.Files.ToApiFilesSearch().ToList();
            }

            if (searchResult.Collections != null)
            {
                result.Collections = searchResult.Collections.ToApiCollectionsSearch().ToList();
            }

            return result;
        }
        
        /// <summary>
        /// Copies only the total loss and ORL values from the calculation result.
        /// </summary>
        public static ApiSorCalculate ToApiSorCalculate(this SorCalculateData data)
        {
            return new ApiSorCalculate()
            {
                TotalLoss = data.TotalLoss,
                Orl = data.Orl,
            };
        }
    }
}
