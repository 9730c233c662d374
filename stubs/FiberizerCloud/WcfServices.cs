// Stands in for the cloud server's WCF services at {site}/services/: AliveService.svc,
// FiberizerWebDataOperationsService.svc and LorvarelService.svc as the client's binding calls them (SOAP 1.2 messages in
// binary encoding over HTTP), with the Basic authorization header and the SOAP header X-Project-id of WcfClient and
// LorvarelServiceModel.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using FiberizerApi.Shared;
using FiberizerApi.Shared.Models;
using FiberizerCloud.Contracts.AliveService;
using FiberizerCloud.Contracts.FiberizerWebDataOperationsService;
using FiberizerCloud.Contracts.LorvarelService;
using FiberizerShared;
using FiberizerShared.Abstract;
using FiberizerShared.Filter;
using FiberizerWeb.FiberizerWebDataOperationsService;
using FiberizerWeb.LorvarelService;
using Newtonsoft.Json;
using SchemeEditorShared.V2;
using Filter = FiberizerWeb.FiberizerWebDataOperationsService.Filter;
using Location = FiberizerWeb.FiberizerWebDataOperationsService.Location;

namespace FiberizerCloud
{
    public static class WcfServices
    {
        private const string Namespace = "http://tempuri.org/";
        private static readonly MessageEncoder Encoder = new BinaryMessageEncodingBindingElement
        {
            ReaderQuotas = { MaxArrayLength = int.MaxValue, MaxStringContentLength = int.MaxValue, MaxBytesPerRead = int.MaxValue }
        }.CreateMessageEncoderFactory().Encoder;
        private static readonly Dictionary<string, Tuple<object, Type>> Services = new Dictionary<string, Tuple<object, Type>>(StringComparer.OrdinalIgnoreCase)
        {
            { "AliveService.svc", Tuple.Create((object)new AliveServiceImpl(), typeof(IAliveService)) },
            { "FiberizerWebDataOperationsService.svc", Tuple.Create((object)new DataOperationsService(), typeof(Contracts.FiberizerWebDataOperationsService.IFiberizerWebDataOperationsService)) },
            { "LorvarelService.svc", Tuple.Create((object)new LorvarelServiceImpl(), typeof(ILorvarelService)) }
        };

        [ThreadStatic] private static string _authorization;
        [ThreadStatic] private static MessageHeaders _headers;

        // Answers a call to {site}/services/<Name>.svc: the client's binary SOAP message is read, the contract's operation
        // of its action called with the parameters its body carries, and the result (or a fault) sent back the same way.
        // (Mono's ServiceHost would listen on every address of the machine; the site listens on its own only.)
        public static bool TryHandle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            if (!path.StartsWith("/services/", StringComparison.OrdinalIgnoreCase))
                return false;
            Tuple<object, Type> service;
            if (!Services.TryGetValue(path.Substring("/services/".Length), out service) || context.Request.HttpMethod != "POST")
            {
                context.Response.StatusCode = 404;
                return true;
            }
            var request = Encoder.ReadMessage(context.Request.InputStream, int.MaxValue, context.Request.ContentType);
            Message reply;
            var method = service.Item2.GetMethods().FirstOrDefault(m => m.GetCustomAttribute<OperationContractAttribute>()?.Action == request.Headers.Action);
            try
            {
                // An action no operation of the contract carries ends in the catch below as a
                // receiver fault with status 500, unlike WCF's ServiceHost, which answers such a
                // message with an ActionNotSupported fault that blames the sender for a contract
                // filter mismatch.
                if (method == null)
                    throw new FaultException("No operation has the action " + request.Headers.Action);
                _authorization = context.Request.Headers["Authorization"];
                _headers = request.Headers;
                var parameters = method.GetParameters();
                var arguments = parameters.Select(p => p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray();
                using (var reader = request.GetReaderAtBodyContents())
                {
                    var empty = reader.IsEmptyElement;
                    reader.ReadStartElement(method.Name, Namespace);
                    while (!empty && reader.MoveToContent() == XmlNodeType.Element)
                    {
                        var index = Array.FindIndex(parameters, p => p.Name == reader.LocalName);
                        if (index < 0)
                        {
                            reader.Skip();
                            continue;
                        }
                        arguments[index] = new DataContractSerializer(parameters[index].ParameterType, parameters[index].Name, Namespace).ReadObject(reader);
                    }
                }
                object result;
                try
                {
                    result = method.Invoke(service.Item1, arguments);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
                reply = Message.CreateMessage(request.Version, method.GetCustomAttribute<OperationContractAttribute>().ReplyAction, new ResultWriter(method, result));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("WCF " + request.Headers.Action + ": " + e.Message);
                // Any exception's own message goes back in the fault, unlike WCF's ServiceHost,
                // which by default, without exception detail included in faults, replaces the
                // message of every exception other than a FaultException with a generic
                // internal-error text.
                reply = Message.CreateMessage(request.Version, MessageFault.CreateFault(FaultCode.CreateReceiverFaultCode("InternalServiceFault", Namespace), e.Message),
                    "http://www.w3.org/2005/08/addressing/soap/fault");
                context.Response.StatusCode = 500;
            }
            finally
            {
                _authorization = null;
                _headers = null;
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            context.Response.ContentType = Encoder.ContentType;
            using (var body = new MemoryStream())
            {
                Encoder.WriteMessage(reply, body);
                context.Response.OutputStream.Write(body.ToArray(), 0, (int)body.Length);
            }
            return true;
        }

        // The body of a reply: <OperationResponse><OperationResult>result</OperationResult></OperationResponse>.
        private class ResultWriter : BodyWriter
        {
            private readonly MethodInfo _method;
            private readonly object _result;

            public ResultWriter(MethodInfo method, object result) : base(true)
            {
                _method = method;
                _result = result;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                writer.WriteStartElement(_method.Name + "Response", Namespace);
                if (_method.ReturnType != typeof(void))
                    new DataContractSerializer(_method.ReturnType, _method.Name + "Result", Namespace).WriteObject(writer, _result);
                writer.WriteEndElement();
            }
        }

        // The signed-in user of the call (Basic authorization header), else a fault.
        public static string User()
        {
            return CloudData.Authenticate(_authorization) ?? throw new FaultException("401 Unauthorized");
        }

        // The project of the call (SOAP header X-Project-id) if the user is on its team, else a fault.
        public static CloudProject Project()
        {
            var user = User();
            var index = _headers.FindHeader("X-Project-id", "");
            var project = index < 0 ? null : CloudData.FindProject(_headers.GetHeader<Guid>(index), user);
            return project ?? throw new FaultException("404 Project not found");
        }

        public static byte[] Unzip(byte[] zipped)
        {
            return Fiberizer.Dal.Utils.ZipUtility.Unzip(zipped);
        }

        public static FaultException NotDone(string operation)
        {
            return new FaultException(operation + " is not served by the cloud stand-in");
        }
    }

    public class AliveServiceImpl : IAliveService
    {
        public void IsAlive()
        {
        }

        public string GetVersion()
        {
            return typeof(AliveServiceImpl).Assembly.GetName().Version.ToString();
        }

        public ConnectionInfo GetConnectionInfo()
        {
            var site = Program.Site.TrimEnd('/');
            return new ConnectionInfo { ServerUrl = site, ApiUrl = site };
        }
    }

    public class DataOperationsService : Contracts.FiberizerWebDataOperationsService.IFiberizerWebDataOperationsService
    {
        public SorCalculateData ApplyChangeSet(Guid sorGuid, string changeSet) => SorOperations.ApplyChangeSet(WcfServices.Project(), sorGuid, changeSet);

        private static int Position(Func<StoredFile, bool> filter, Guid fileId, string orderString, string[] types = null)
        {
            var project = WcfServices.Project();
            return CloudData.Query(project, filter, types, CloudData.OrderStringToSort(orderString)).FindIndex(f => f.Meta.Id == fileId);
        }

        public int GetFilePositionInAll(Guid fileId, string orderString) => Position(f => true, fileId, orderString);

        public int GetFilePositionInRoot(Guid fileId, string orderString) => Position(f => f.CollectionId == null, fileId, orderString);

        public int GetFilePositionInTag(Guid tagId, Guid fileId, string orderString) => Position(f => f.CollectionId == tagId, fileId, orderString);

        public int GetFilePositionInReports(Guid fileId, string orderString) => Position(f => true, fileId, orderString, new[] { "pdf", "xlsx" });

        public int GetFilePositionInReport(Guid reportId, Guid fileId, string orderString) => Position(f => f.ReportId == reportId, fileId, orderString);

        public int GetFilePositionInProtoCable(Guid protoCableId, Guid fileId, string orderString) =>
            Position(f => (f.Meta as ApiCableInstanceFile)?.ProtoCableId == protoCableId, fileId, orderString);

        public int GetFilePositionInOtdr(string opticalModuleSerialNumber, string mainframeId, Guid fileId, string orderString) =>
            Position(f => f.Meta.Type == "sor" && f.OpticalModuleSerialNumber == opticalModuleSerialNumber && f.OtdrMainframeId == mainframeId, fileId, orderString);

        public int GetFilePositionInRoute(Guid routeId, Guid fileId, string orderString) => Position(f => f.RouteId == routeId, fileId, orderString);

        public int GetFilePositionInRootRoute(Guid fileId, string orderString) => Position(f => f.RouteId != null, fileId, orderString);

        public int GetFilePositionInCableInstances(Guid fileId, string orderString) => Position(f => true, fileId, orderString, new[] { "cableinstance" });

        public string GetAnalyzedChangeSet(Guid sorId, string changeSet, AnalyzeSettings settings) => SorOperations.AnalyzedChangeSet(WcfServices.Project(), sorId, changeSet, settings);

        public byte[] GetAnalyzedFileBody(Guid sorId, AnalyzeSettings settings) => SorOperations.Analyze(WcfServices.Project(), sorId, settings);

        public UploadFilesResult UploadFiles(Guid? collectionId, List<UploadFileModel> files, bool fsSync)
        {
            var project = WcfServices.Project();
            var result = new UploadFilesResult();
            var uploaded = new List<ApiFile>();
            foreach (var file in files)
            {
                var body = WcfServices.Unzip(file.ZippedData);
                if (file.Is(FiberizerApi.DAL.Models.FileType.FileType.Pdf))
                {
                    // As the local database does (ODataInterceptors.AddPdfEmbeddedSors): its SORs beside it, kept without them.
                    var pdf = SorOperations.Native.GetPdfEmbeddedSorsAndPdfWithoutAttachments(body);
                    body = pdf.PdfData;
                    foreach (var sor in pdf.EmbededSors)
                        CloudData.AddFile(project, collectionId, Path.GetFileNameWithoutExtension(sor.Name), ".sor", sor.Data, null);
                }
                var stored = CloudData.AddFile(project, collectionId, file.Name, file.Extension, body, file.Id == Guid.Empty ? (Guid?)null : file.Id);
                uploaded.Add(stored.Meta);
            }
            result.UploadedApiFilesJson = JsonConvert.SerializeObject(uploaded, JsonSettings.SerializerSettings);
            return result;
        }

        public UploadBidirFilesResult UploadBidirFiles(Guid? collectionId, List<UploadBidirFileModel> bidirFiles) =>
            CloudData.UploadBidirFiles(WcfServices.Project(), collectionId, bidirFiles);

        public void UpdateFileBody(Guid fileId, byte[] body)
        {
            var project = WcfServices.Project();
            var file = CloudData.FindFile(project, fileId) ?? throw new FaultException("404 File not found");
            lock (CloudData.Sync)
            {
                file.Body = WcfServices.Unzip(body);
                file.Meta.LastModifiedDate = DateTime.UtcNow;
            }
            SignalRServer.Push(project.Project.Id, null, "FilesHub", "OnUpdateFile", file.Meta);
        }

        public void UpdateFileUiParameters(Guid fileId, string uiParameters)
        {
            var project = WcfServices.Project();
            var file = CloudData.FindFile(project, fileId) ?? throw new FaultException("404 File not found");
            lock (CloudData.Sync)
                file.Meta.UiParameters = uiParameters;
        }

        public List<FileName> GetSorFileNames(Guid collectionId)
        {
            var project = WcfServices.Project();
            return CloudData.Query(project, f => f.CollectionId == collectionId, new[] { "sor" }, null)
                .Select(f => new FileName { Id = f.Meta.Id, Name = f.Meta.Name }).ToList();
        }

        public List<FileFullName> GetFileNamesWithExtension(Guid? collectionId, string extension)
        {
            var project = WcfServices.Project();
            return CloudData.Query(project, f => f.CollectionId == collectionId, extension == null ? null : new[] { extension.TrimStart('.') }, null)
                .Select(f => new FileFullName { Name = f.Meta.Name, Extenstion = f.Meta.Type }).ToList();
        }

        public void MoveFiles(List<Guid> fileIds, Guid? collectionId)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                foreach (var file in project.Files.Where(f => fileIds.Contains(f.Meta.Id)))
                    file.CollectionId = collectionId;
        }

        public void AnalyzeFiles(List<Guid> shouldBeSorFileIds, AnalyzeSettings settings) => SorOperations.AnalyzeFiles(WcfServices.Project(), shouldBeSorFileIds, settings);

        public void TemplateFiles(Guid templateId, List<Guid> toDirectIds, List<Guid> toInvertIds, OtherEndInfo otherEndInfo, PonInfo ponInfo) =>
            SorOperations.TemplateFiles(WcfServices.Project(), templateId, toDirectIds, toInvertIds, otherEndInfo, ponInfo);

        public bool IsNewCableInstanceFileName(string name)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                return !project.Files.Any(f => f.Meta.Type == "cableinstance" && string.Equals(f.Meta.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        // The report template's body, zipped.
        public byte[] GetReportTemplateTagBodyAsync(Guid tagId)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                return project.ReportBodies.TryGetValue(tagId, out var body) ? Fiberizer.Dal.Utils.ZipUtility.Zip(body) : throw new FaultException("404 Report not found");
        }

        public void UpdateReportBody(Guid reportId, byte[] body)
        {
            var project = WcfServices.Project();
            ApiReport report;
            lock (CloudData.Sync)
            {
                report = project.Reports.FirstOrDefault(r => r.Id == reportId) ?? throw new FaultException("404 Report not found");
                project.ReportBodies[reportId] = WcfServices.Unzip(body);
            }
            SignalRServer.Push(project.Project.Id, null, "ReportsHub", "OnUpdateReport", report);
        }

        public List<Connector> GetStandardComponents()
        {
            WcfServices.User();
            return new List<Connector>();
        }

        public Infrastructure GetInfrastructure()
        {
            return WcfServices.Project().Infrastructure;
        }

        public List<string> GetWavelengthsFromOltsFiles(List<Guid> fileIds) => SorOperations.GetWavelengthsFromOltsFiles(WcfServices.Project(), fileIds);

        public string GetUserFistNameAndLastName(string userName)
        {
            WcfServices.User();
            return userName;
        }

        public List<Filter> GetFilters()
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                return project.Filters.ToList();
        }

        public Guid AddFilter(string name, FilterParameters parameters)
        {
            var project = WcfServices.Project();
            var filter = new Filter { Id = Guid.NewGuid(), Name = name, Body = parameters.ToXmlString() };
            lock (CloudData.Sync)
                project.Filters.Add(filter);
            return filter.Id;
        }

        public void RemoveFilter(Guid filterId)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                project.Filters.RemoveAll(f => f.Id == filterId);
        }

        public void UpdateFilter(Guid filterId, FilterParameters parameters)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                foreach (var filter in project.Filters.Where(f => f.Id == filterId))
                    filter.Body = parameters.ToXmlString();
        }

        public void RenameFilter(Guid filterId, string name)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                foreach (var filter in project.Filters.Where(f => f.Id == filterId))
                    filter.Name = name;
        }

        public void UpdateOtdr(FiberizerWeb.FiberizerWebDataOperationsService.Otdr otdr)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                foreach (var stored in project.Otdrs.Where(o => o.Id == otdr.Id))
                    JsonConvert.PopulateObject(JsonConvert.SerializeObject(otdr, JsonSettings.SerializerSettings), stored, JsonSettings.SerializerSettings);
        }

        public void UpdateRtu(FiberizerWeb.FiberizerWebDataOperationsService.Rtu rtu)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                foreach (var stored in project.Rtus.Where(r => r.Id == rtu.Id))
                    JsonConvert.PopulateObject(JsonConvert.SerializeObject(rtu, JsonSettings.SerializerSettings), stored, JsonSettings.SerializerSettings);
        }

        public void AddLocation(Location newLocation)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                project.Infrastructure.Graph.Locations[newLocation.Id] = newLocation;
        }

        public void RemoveLocation(List<Guid> locationIds)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                foreach (var id in locationIds)
                    project.Infrastructure.Graph.Locations.Remove(id);
        }

        public void UpdateLocation(List<Location> locations)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                foreach (var location in locations)
                    project.Infrastructure.Graph.Locations[location.Id] = location;
        }

        public void AddCable(Cable newCable)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                project.Infrastructure.Graph.Cables[newCable.Id] = newCable;
        }

        public void RemoveCable(List<Guid> cableIds)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                foreach (var id in cableIds)
                    project.Infrastructure.Graph.Cables.Remove(id);
        }

        public void UpdateCable(Cable cable)
        {
            AddCable(cable);
        }

        public void AddProtoCable(ProtoCable newProtoCable)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                (newProtoCable.IsCable ? project.Infrastructure.Prototypes.ProtoCables : project.Infrastructure.Prototypes.ProtoModules)[newProtoCable.Id] = newProtoCable;
        }

        public void RemoveProtoCable(List<Guid> protoCableIds)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                foreach (var id in protoCableIds)
                    if (!project.Infrastructure.Prototypes.ProtoCables.Remove(id))
                        project.Infrastructure.Prototypes.ProtoModules.Remove(id);
        }

        public void UpdateProtoCable(ProtoCable protoCable)
        {
            AddProtoCable(protoCable);
        }

        public bool CreateSamples() => throw WcfServices.NotDone(nameof(CreateSamples));
    }

    public class LorvarelServiceImpl : ILorvarelService
    {
        public byte[] GetZipStream(List<Guid> fileIds)
        {
            var project = WcfServices.Project();
            return Zip(CloudData.Query(project, f => fileIds.Contains(f.Meta.Id), null, null).Select(f => Tuple.Create(f.Meta.Name + "." + f.Meta.Type, f.Body)));
        }

        public byte[] ConvertEverySorFileToCsvAndZip(List<Guid> fileIds)
        {
            var project = WcfServices.Project();
            return Zip(CloudData.Query(project, f => fileIds.Contains(f.Meta.Id), new[] { "sor" }, null)
                .Select(f => Tuple.Create(f.Meta.Name + ".csv", Fiberizer.Dal.Sor2CsvEx.GetSorEventsAndConvertToCsvBytes(f.Body))));
        }

        // The collection's files and, in folders, its collections'.
        public byte[] GetCollectionAsZip(Guid collectionId)
        {
            var project = WcfServices.Project();
            IEnumerable<Tuple<string, byte[]>> Entries(Guid id, string folder)
            {
                List<ApiCollection> children;
                lock (CloudData.Sync)
                    children = project.Collections.Where(c => c.ParentId == id).ToList();
                return CloudData.Query(project, f => f.CollectionId == id, null, null).Select(f => Tuple.Create(folder + f.Meta.Name + "." + f.Meta.Type, f.Body))
                    .Concat(children.SelectMany(c => Entries(c.Id, folder + c.Name + "/")));
            }
            return Zip(Entries(collectionId, ""));
        }

        // A zip archive of the entries (name, body).
        private static byte[] Zip(IEnumerable<Tuple<string, byte[]>> entries)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                    foreach (var file in entries)
                        using (var entry = archive.CreateEntry(file.Item1).Open())
                            entry.Write(file.Item2, 0, file.Item2.Length);
                return stream.ToArray();
            }
        }

        // An empty compare file related to its SORs (OperationRepository.CreateCompareMany).
        public Guid CreateCompareMany(Guid? collectionId, string name, List<Guid> ids)
        {
            var project = WcfServices.Project();
            return CloudData.AddDerivedFile(project, collectionId, name, "compare", new byte[0], RelationType.CompareMany, ids);
        }

        // The SORs' link map as a .lmap file related to them (OperationRepository.CreateLinkMap).
        public Guid CreateLinkMap(Guid? collectionId, string name, List<Guid> ids, double macrobendThreshold)
        {
            var project = WcfServices.Project();
            var linkMap = System.Text.Encoding.UTF8.GetBytes(SorOperations.BuildLinkMap(project, ids, macrobendThreshold));
            return CloudData.AddDerivedFile(project, collectionId, name, "lmap", linkMap, RelationType.LinkMapHasSor, ids);
        }

        public Guid GenerateBidir(Guid? collectionId, BidirSource bidirSource) => SorOperations.GenerateBidir(WcfServices.Project(), collectionId, bidirSource);

        public CableInstanceParameters GetRefreshedCableInstanceParameters(Guid cableInstanceFileId) => CableInstances.Read(WcfServices.Project(), cableInstanceFileId);

        public void SetEventLossThreshold(Guid cableInstanceFileId, double eventLossThreshold) =>
            CableInstances.Change(WcfServices.Project(), cableInstanceFileId, p => p.CreationParameters.EventLossThreshold = eventLossThreshold);

        // The traces of each pair related as the two ends of a fibre (OperationRepository.CreateBidirLink).
        public bool CreateBidirLink(List<BidirSource> bidirSources)
        {
            var project = WcfServices.Project();
            lock (CloudData.Sync)
                project.Relations.AddRange(bidirSources.Select(s => Tuple.Create(RelationType.Bidir, s.ABTraceId, s.BATraceId)));
            return true;
        }

        public Guid GenerateOxScheme(Guid? collectionId, string name, Guid sorId) => SorOperations.GenerateOxScheme(WcfServices.Project(), collectionId, name, sorId);

        public bool CreateRelationFromCableInstanceToSor(Guid cableInstanceId, Guid sorId)
        {
            CableInstances.Relate(WcfServices.Project(), cableInstanceId, sorId);
            return true;
        }

        public Guid GenerateCableInstance(Guid protoCableId, string cableInstanceName, CableInstanceParameters cableInstanceParameters) =>
            CableInstances.Generate(WcfServices.Project(), protoCableId, cableInstanceName, cableInstanceParameters);

        public string GetFirstCableInstanceFileNameHavingProtoFiberId(Guid protoFiberId) => CableInstances.FirstHavingProtoFiber(WcfServices.Project(), protoFiberId);

        public Guid GenerateCableInstanceReport(string name, Guid reportId, Guid cableInstanceId, FiberizerShared.ReportGenerator.ReportMedia reportMedia,
            Dictionary<string, object> settings, string locale, TimeSpan timeZoneOffset) => throw WcfServices.NotDone(nameof(GenerateCableInstanceReport));

        public Guid GenerateSor(Guid? collectionId, string name, Guid schemeId, FiberizerWeb.LorvarelService.MeasurementParameters measurementParameters, Guid otdrId) =>
            SorGeneration.GenerateSor(WcfServices.Project(), collectionId, name, schemeId, measurementParameters, otdrId);

        public SorGenParameters GetAutomaticSorGenParameters(Guid schemeId, Guid otdrId, double wavelength) =>
            SorGeneration.GetAutomaticSorGenParameters(WcfServices.Project(), schemeId, otdrId, wavelength);
    }
}
