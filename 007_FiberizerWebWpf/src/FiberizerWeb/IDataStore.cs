/*
 * Declares the asynchronous data-access contract the web UI works through for one project:
 * collections and files, file bodies with a local body cache, file listings and positions under
 * many scopes, SOR analysis, reports, filters, OTDR and RTU containers, routes, infrastructure,
 * generated artifacts, projects and zip exports. Every member returns a Task except
 * IsFileBodyCached, UpdateBodyCache, ResetFileBodyCache and SetMeProperty, which are synchronous.
 * The listing methods return the files for one scope together with an int, and each
 * GetFilePositionIn method mirrors one of those scopes. Several writers take an fsSync flag that
 * defaults to true.
 */
namespace FiberizerWeb
{
  using FiberizerApi.Shared.Models;
  using FiberizerApi.Shared.Models.LinkMap;
  using FiberizerWeb.FiberizerWebDataOperationsService;
  using FiberizerWeb.ServiceClients.WebApi;
  using FiberizerWeb.ViewModels;
  using FiberizerWeb.ViewModels.Api;
  using FiberizerWeb.ViewModels.Dialogs;
  using FiberizerWeb.ViewModels.Files;
  using FiberizerWeb.ViewModels.Filter;
  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using Fiberizer.Dal.Models;
  using FiberizerReport;
  using InventoryProj.Common.PCL.Models.Types;
  using SchemeEditorShared.V2;
  using FiberizerShared;
  using FiberizerShared.Abstract;
  using FiberizerShared.Filter;
  using FiberizerShared.ReportGenerator;
  using LorvarelService;
  using Filter = FiberizerWebDataOperationsService.Filter;
  using Otdr = FiberizerWebDataOperationsService.Otdr;
  using MeasurementParameters = SchemeEditorShared.V2.MeasurementParameters;

  public interface IDataStore
  {
    /// <summary>
    /// Set the corresponding project id in all data service objects.
    /// Is called every time the project is loaded/changed. Must be called
    /// before any further requests to data service.
    /// </summary>
    Task SetProjectId(Guid projectId);

    /// <summary>
    /// parentTagId is nullable. fsSync defaults to true here and in DeleteCollection,
    /// RenameCollection, RemoveFiles and UploadFiles, so a caller that wants the other behaviour
    /// must pass false explicitly.
    /// </summary>
    Task<ApiCollection> AddCollection(string name, Guid? parentTagId, bool fsSync = true);

    /// <summary>
    /// includeChildrenTree defaults to false, so the child tree is requested only when a caller
    /// asks for it.
    /// </summary>
    Task<ApiCollection> GetCollection(Guid collectionId, bool includeChildrenTree = false);

    Task<List<ApiCollection>> GetCollections(Guid? parentId);

    Task DeleteCollection(Guid collectionId, bool fsSync = true);

    Task RenameCollection(Guid collectionId, string name, bool fsSync = true);

    /// <summary>
    /// Unlike the other collection writers, the move takes no fsSync flag; the collection can be
    /// renamed in the same call, and a null parentId is accepted.
    /// </summary>
    Task MoveCollection(Guid collectionId, Guid? parentId, string newName);

    /// <summary>
    /// isSorFile defaults to false and includeRelations defaults to true, so a plain call requests
    /// relations but does not mark the file as SOR.
    /// </summary>
    Task<FileViewModel> GetFile(Guid fileId, bool isSorFile = false, bool includeRelations = true);

    Task<byte[]> GetFileBody(Guid id);

    Task UpdateFileBody(Guid id, byte[] data);

    Task RemoveFiles(List<Guid> fileIds, bool fsSync = true);

    Task RenameFile(Guid fileId, string name);

    Task UpdateFileUiParameters(Guid id, string uiParameters);

    /// <summary>
    /// This and the next two cache members are synchronous, unlike GetFileBody and UpdateFileBody
    /// around them.
    /// </summary>
    bool IsFileBodyCached(Guid id);

    /// <summary>
    /// isFilteredSorBody defaults to false, so a caller storing a filtered SOR body must set it
    /// explicitly.
    /// </summary>
    void UpdateBodyCache(Guid fileId, byte[] data, bool isFilteredSorBody = false);

    void ResetFileBodyCache(Guid id);

    Task<ApiCollection> GetFileCollection(Guid fileId);

    Task<List<ApiFile>> GetSelectedFiles(List<Guid> fileIds, bool includeCollections = false);

    /// <summary>
    /// collectionId is nullable; unlike this method, the bidirectional upload below has no fsSync
    /// flag.
    /// </summary>
    Task<UploadFilesResult> UploadFiles(Guid? collectionId, List<UploadFileModel> files,
      bool fsSync = true);

    Task<UploadBidirFilesResult> UploadBidirFiles(Guid? collectionId, List<UploadBidirFileModel> files);
    
    /// <summary>
    /// Many file ids go in and a single ApiSorCommonProperties comes back.
    /// </summary>
    Task<ApiSorCommonProperties> GetSorCommonProperties(List<Guid> fileIds);
    
    /// <summary>
    /// One changeset object is passed for the whole list of sorIds.
    /// </summary>
    Task SetSorCommonProperties(List<Guid> sorIds, ApiSorCommonProperties changeset);
    
    Task SaveUserSettings(UserSettingsData userSettingsData);
    
    Task<UserSettingsData> GetUserSettings();

    #region Filtering

    /// <summary>
    /// In this region each listing returns a Tuple whose first item is an int and whose second is
    /// the file list; GetFilesInfo and FileQuerySettings shape each request.
    /// </summary>
    Task<Tuple<int, List<ApiFile>>> GetAllFiles(GetFilesInfo info, FileQuerySettings querySettings);

    Task<Tuple<int, List<ApiFile>>> GetRootFiles(GetFilesInfo info, FileQuerySettings querySettings);

    Task<Tuple<int, List<ApiFile>>> GetCollectionFiles(Guid collectionId, GetFilesInfo info,
      FileQuerySettings querySettings);

    Task<Tuple<int, List<ApiFile>>> GetOtdrFiles(GetFilesInfo info, FileQuerySettings querySettings);

    /// <summary>
    /// This overload identifies the OTDR by two strings, the optical module serial number and the
    /// mainframe id, rather than by a Guid.
    /// </summary>
    Task<Tuple<int, List<ApiFile>>> GetOtdrFiles(string opticalModuleSerialNumber, string otdrMainframeId,
      GetFilesInfo info, FileQuerySettings querySettings);

    Task<Tuple<int, List<ApiFile>>> GetReportFiles(GetFilesInfo info, FileQuerySettings querySettings);

    Task<Tuple<int, List<ApiFile>>> GetReportFiles(Guid reportId, GetFilesInfo info,
      FileQuerySettings querySettings);

    Task<Tuple<int, List<ApiFile>>> GetProtoCableFiles(GetFilesInfo info, FileQuerySettings querySettings);

    Task<Tuple<int, List<ApiFile>>> GetProtoCableFiles(Guid protoCableId, GetFilesInfo info,
      FileQuerySettings querySettings);

    Task<Tuple<int, List<ApiFile>>> GetFilterFiles(FilterParameters filter, GetFilesInfo info,
      FileQuerySettings querySettings);

    Task<Tuple<int, List<ApiFile>>> GetRouteFiles(GetFilesInfo info, FileQuerySettings querySettings);

    Task<Tuple<int, List<ApiFile>>> GetRouteFiles(Guid routeId, GetFilesInfo info,
      FileQuerySettings querySettings);

    /// <summary>
    /// Each GetFilePositionIn method returns an int for one file id in a scope that matches a
    /// listing above, and takes the same FileQuerySettings type the listings use.
    /// </summary>
    Task<int> GetFilePositionInAll(Guid fileId, FileQuerySettings querySettings);
    Task<int> GetFilePositionInRoot(Guid fileId, FileQuerySettings querySettings);
    Task<int> GetFilePositionInRootRoute(Guid fileId, FileQuerySettings querySettings);

    Task<int> GetFilePositionInCollection(Guid collectionId, Guid fileId,
      FileQuerySettings querySettings);

    Task<int> GetFilePositionInOtdr(string opticalModuleSerialNumber, string mainframeId, Guid fileId,
      FileQuerySettings querySettings);

    Task<int> GetFilePositionInReports(Guid fileId, FileQuerySettings querySettings);

    Task<int> GetFilePositionInCableInstances(Guid fileId, FileQuerySettings querySettings);

    Task<int> GetFilePositionInProtoCable(Guid protoCableId, Guid fileId,
      FileQuerySettings querySettings);

    Task<int> GetFilePositionInReport(Guid reportId, Guid fileId, FileQuerySettings querySettings);

    Task<int> GetFilePositionInRoute(Guid routeId, Guid fileId, FileQuerySettings querySettings);

    Task<List<string>> GetWavelengthsFromOltsFiles(List<Guid> fileIds);
    
    /// <summary>
    /// An array of ids goes in with query settings, and an array of ids comes back.
    /// </summary>
    Task<Guid[]> OrderFileIds(Guid[] fileIds, FileQuerySettings querySettings);

    #endregion

    /// <summary>
    /// The filter flag has no default, so every caller decides whether it wants the filtered body.
    /// </summary>
    Task<byte[]> GetSorFileBody(Guid id, bool filter);

    /// <summary>
    /// Takes a single file id with AnalyzeSettings and returns the analyzed body as bytes.
    /// </summary>
    Task<byte[]> GetAnalyzedFileBody(Guid ids, AnalyzeSettings settings);

    /// <summary>
    /// The changeset travels as a string both ways: it goes in with AnalyzeSettings, and a string
    /// comes back.
    /// </summary>
    Task<string> GetAnalyzedChangeSet(Guid id, string changeset, AnalyzeSettings settings);

    /// <summary>
    /// Takes a changeset string without analysis settings and returns SorCalculateData rather than
    /// a body.
    /// </summary>
    Task<SorCalculateData> ApplyChangeSet(Guid id, string changeset);

    Task AnalyzeFiles(List<SorFileViewModel> sorFiles, AnalyzeSettings settings);

    Task<ApiReport> AddReport(UploadFileModel uploadModel);

    Task<byte[]> GetReportTemplateTagBody(Guid tagId);

    Task UpdateReportBody(Guid bodyId, byte[] newBody);

    Task RemoveReports(List<Guid> reportIds);

    Task RenameReport(ReportTagViewModel reportVm, string name);

    Task<ApiReportSettings> GetReportSettings(Guid reportId);

    /// <summary>
    /// The distance unit is passed as an int and the locale as a string, next to the report parts
    /// and media; collectionId may be null.
    /// </summary>
    Task<ApiFile> CreateReport(Guid? collectionId, string name, ReportMedia media,
      List<GenerateReportPart> parts, int distanceUnit, string locale);

#region Filters

    /// <summary>
    /// Returns the new filter's Guid; GetFilters returns the service-side Filter type aliased in
    /// the usings, not FilterViewModel.
    /// </summary>
    Task<Guid> AddFilter(string name, FilterParameters parameters);

    Task<List<Filter>> GetFilters();

    Task SaveFilter(FilterViewModel filterVm);

    Task RenameFilter(Guid id, string name);

    Task RemoveFilter(Guid id);
    
#endregion

#region Containers

    /// <summary>
    /// Adders take and return the Api types, while UpdateOtdr and UpdateRtu take the service-side
    /// Otdr and Rtu types.
    /// </summary>
    Task<ApiOtdr> AddOtdr(ApiOtdr apiOtdr);
    
    Task<ApiRtu> AddRtu(ApiRtu apiRtu);

    Task UpdateOtdr(Otdr modifiedOtdr);

    Task UpdateRtu(Rtu modifiedRtu);
    
    Task DeleteOtdr(Guid otdrId);

    Task DeleteRtu(Guid rtuId);

#endregion

#region Routes

    /// <remarks>Does not set RouteFolder, RtuRouteConnection, CreatorRtu</remarks>
    Task<ApiRoute> AddRoute(ApiRoute routeToAdd, Guid? parentId);
    
    Task<ApiRouteCollection> AddRouteCollection(string name, Guid? parentId);
    
    Task<ApiRtuRouteConnection> AddRtuRouteConnection(Guid routeId, ApiRtuRouteConnection connection);
    
    Task UpdateRoute(ApiRoute apiRoute);
    
    Task DeleteRoute(Guid routeId);
    
    Task DeleteRouteCollection(Guid collectionId);
    Task DeleteRtuRouteConnection(Guid routeId);
    
    Task RenameRouteCollection(Guid routeId, string newName);

#endregion

#region NetRoutes

    Task<ApiNetRoute> AddNetRoute(ApiNetRoute apiNetRoute);
    Task UpdateNetRoute(ApiNetRoute apiNetRoute);
    Task DeleteNetRoutes(List<Guid> routeIds);

#endregion

#region Infrastructure

    Task AddLocation(Location location);
    
    Task AddCable(Cable cable);
    
    Task AddProtoCable(ProtoCable protoCable);

    Task<ApiFiberType> AddFiberType(ApiFiberType fiberType);

    /// <summary>
    /// Location updates and the three deletes below use params arrays, so they accept one item,
    /// several, or none; DeleteFiberTypes takes a List instead.
    /// </summary>
    Task UpdateLocation(params Location[] location);

    Task UpdateCable(Cable cable);
    
    Task UpdateProtoCable(ProtoCable protoCable);
    
    Task UpdateFiberType(ApiFiberType fiberType);

    Task DeleteLocations(params Guid[] locationIds);
    
    Task DeleteCables(params Guid[] cableIds);
    
    Task DeleteProtoCables(params Guid[] protoCableIds);
    
    Task DeleteFiberTypes(List<Guid> fiberTypeIds);
    
    Task<string> GetFirstCableInstanceFileNameHavingProtoFiberId(Guid protoFiberId);
    
    #endregion

    Task<ApiCopyResult> Copy(ApiCopy copy);
    
    Task<FiberizerWebDataOperationsService.Infrastructure> GetInfrastructure();

    Task<List<Connector>> GetStandardComponents();

    Task CreateBidirLink(List<BidirSource> bidirSources);

    /// <summary>
    /// This and the other Generate and Create methods below that return a Guid hand back the id of
    /// the new item; collectionId may be null.
    /// </summary>
    Task<Guid> GenerateBidir(Guid? collectionId, BidirSource bidirSource);

    /// <summary>
    /// SORs are split into two lists, one to direct and one to invert, against a single template
    /// source id.
    /// </summary>
    Task TemplateFiles(Guid templateSourceId, List<SorFileViewModel> toDirectSors,
      List<SorFileViewModel> toInvertSors, OtherEndInfo otherEndInfo, PonInfo ponInfo);

    Task MoveFiles(List<Guid> fileIds, Guid? collectionId);

    Task<IEnumerable<FileName>> GetSorFileNames(Guid collectionId);
    Task<List<FileFullName>> GetFileNames(Guid? collectionId);
    Task<List<string>> GetFileNamesWithExtension(Guid? collectionId, string fileExtension);

    Task<string> GetUserFirstNameAndLastName(string userName);

    Task<bool> IsNewCableInstanceFileName(string name);
    
    Task<CableInstanceParameters> GetRefreshedCableInstanceParameters(Guid cableInstanceFileId);
    
    Task SetEventLossThreshold(Guid cableInstanceFileId, double eventLossThreshold);
    
    Task<Guid> GenerateCableInstance(Guid protoCableId, string name, CableInstanceParameters cableInstanceParameters);

    Task<SorGenParameters> GetAutomaticSorGenParameters(Guid schemeId, Guid otdrId, double wavelength);

    Task<Guid> GenerateOxScheme(Guid? collectionId, string name, Guid id);

    Task<Guid> GenerateSor(Guid? collectionId, string sorName, Guid fileId,
      MeasurementParameters measurementParameters, Guid otdrId);

    Task<Guid> CreateCompareMany(Guid? collectionId, string name, List<Guid> fileids);

    /// <summary>
    /// CreateLinkMap returns a new id, while BuildLinkMap returns an ApiLinkMap object; both take a
    /// macrobend threshold.
    /// </summary>
    Task<Guid> CreateLinkMap(Guid? collectionId, string name, List<Guid> fileIds, double macrobendThreshold);

    Task<ApiLinkMap> BuildLinkMap(List<Guid> sorIds, double macrobendThreshold);

    Task<ApiLinkMap> ChangeLinkMapSpan(ApiLinkMap linkMap, ChangedLinkMapSpanParameters parameters);

    Task<List<ApiProject>> GetProjects();

    /// <summary>
    /// onlyCollections defaults to false.
    /// </summary>
    Task<LoadProjectBatch> LoadProjectBatch(bool onlyCollections = false);

    void SetMeProperty(ApiProjectViewModel projectVm);

    /// <summary>
    /// The zip exports return the whole archive as a byte array.
    /// </summary>
    Task<byte[]> ZipFile(List<Guid> fileIds);

    Task<byte[]> ConvertEverySorFileToCsvAndZip(List<Guid> fileIds);

    Task<byte[]> ZipCollection(Guid collectionId);
  }
}
