// The cloud server's side of the WCF contracts the program's clients call (AliveService.cs,
// FiberizerWebDataOperationsService.cs, LorvarelService.cs of 007): the same names, actions and namespace, synchronous
// operations only (Mono's ServiceHost dispatches them; the clients' Begin/End and task forms are the same messages).
using System.ServiceModel;

namespace FiberizerCloud.Contracts.AliveService
{
    using FiberizerWeb.AliveService;

    [ServiceContract(Name = "AliveService", Namespace = "http://tempuri.org/")]
    public interface IAliveService
    {
        [OperationContract(Action="http://tempuri.org/AliveService/IsAlive", ReplyAction="http://tempuri.org/AliveService/IsAliveResponse")]
        void IsAlive();

        [OperationContract(Action="http://tempuri.org/AliveService/GetVersion", ReplyAction="http://tempuri.org/AliveService/GetVersionResponse")]
        string GetVersion();

        [OperationContract(Action="http://tempuri.org/AliveService/GetConnectionInfo", ReplyAction="http://tempuri.org/AliveService/GetConnectionInfoResponse")]
        FiberizerShared.ConnectionInfo GetConnectionInfo();
    }
}

namespace FiberizerCloud.Contracts.FiberizerWebDataOperationsService
{
    using FiberizerWeb.FiberizerWebDataOperationsService;

    [ServiceContract(Name = "IFiberizerWebDataOperationsService", Namespace = "http://tempuri.org/")]
    public interface IFiberizerWebDataOperationsService
    {
        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/ApplyChangeSet", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/ApplyChangeSetResponse")]
        FiberizerShared.SorCalculateData ApplyChangeSet(System.Guid sorGuid, string changeSet);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInAll", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInAllResponse")]
        int GetFilePositionInAll(System.Guid fileId, string orderString);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRoot", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRootResponse")]
        int GetFilePositionInRoot(System.Guid fileId, string orderString);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInTag", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInTagResponse")]
        int GetFilePositionInTag(System.Guid tagId, System.Guid fileId, string orderString);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInReports", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInReportsResponse")]
        int GetFilePositionInReports(System.Guid fileId, string orderString);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInReport", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInReportResponse")]
        int GetFilePositionInReport(System.Guid reportId, System.Guid fileId, string orderString);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInProtoCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInProtoCableResponse")]
        int GetFilePositionInProtoCable(System.Guid protoCableId, System.Guid fileId, string orderString);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInOtdr", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInOtdrResponse")]
        int GetFilePositionInOtdr(string opticalModuleSerialNumber, string mainframeId, System.Guid fileId, string orderString);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRoute", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRouteResponse")]
        int GetFilePositionInRoute(System.Guid routeId, System.Guid fileId, string orderString);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRootRoute", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRootRouteResponse")]
        int GetFilePositionInRootRoute(System.Guid fileId, string orderString);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInCableInstances", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInCableInstancesResponse")]
        int GetFilePositionInCableInstances(System.Guid fileId, string orderString);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetAnalyzedChangeSet", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetAnalyzedChangeSetResponse")]
        string GetAnalyzedChangeSet(System.Guid sorId, string changeSet, FiberizerShared.Abstract.AnalyzeSettings settings);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetAnalyzedFileBody", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetAnalyzedFileBodyResponse")]
        byte[] GetAnalyzedFileBody(System.Guid sorId, FiberizerShared.Abstract.AnalyzeSettings settings);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UploadFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UploadFilesResponse")]
        FiberizerShared.UploadFilesResult UploadFiles(System.Nullable<System.Guid> collectionId, System.Collections.Generic.List<FiberizerShared.UploadFileModel> files, bool fsSync);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UploadBidirFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UploadBidirFilesResponse")]
        FiberizerShared.UploadBidirFilesResult UploadBidirFiles(System.Nullable<System.Guid> collectionId, System.Collections.Generic.List<FiberizerShared.UploadBidirFileModel> bidirFiles);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFileBody", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFileBodyResponse")]
        void UpdateFileBody(System.Guid fileId, byte[] body);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFileUiParameters", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFileUiParametersResponse")]
        void UpdateFileUiParameters(System.Guid fileId, string uiParameters);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetSorFileNames", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetSorFileNamesResponse")]
        System.Collections.Generic.List<FiberizerShared.FileName> GetSorFileNames(System.Guid collectionId);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFileNamesWithExtension", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFileNamesWithExtensionResponse")]
        System.Collections.Generic.List<FiberizerShared.FileFullName> GetFileNamesWithExtension(System.Nullable<System.Guid> collectionId, string extension);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/MoveFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/MoveFilesResponse")]
        void MoveFiles(System.Collections.Generic.List<System.Guid> fileIds, System.Nullable<System.Guid> collectionId);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/AnalyzeFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/AnalyzeFilesResponse")]
        void AnalyzeFiles(System.Collections.Generic.List<System.Guid> shouldBeSorFileIds, FiberizerShared.Abstract.AnalyzeSettings settings);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/TemplateFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/TemplateFilesResponse")]
        void TemplateFiles(System.Guid templateId, System.Collections.Generic.List<System.Guid> toDirectIds, System.Collections.Generic.List<System.Guid> toInvertIds, FiberizerShared.OtherEndInfo otherEndInfo, FiberizerShared.PonInfo ponInfo);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/IsNewCableInstanceFileName", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/IsNewCableInstanceFileNameResponse")]
        bool IsNewCableInstanceFileName(string name);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetReportTemplateTagBodyAsync", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetReportTemplateTagBodyAsyncResponse")]
        byte[] GetReportTemplateTagBodyAsync(System.Guid tagId);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateReportBody", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateReportBodyResponse")]
        void UpdateReportBody(System.Guid reportId, byte[] body);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetStandardComponents", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetStandardComponentsResponse")]
        System.Collections.Generic.List<SchemeEditorShared.V2.Connector> GetStandardComponents();

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetInfrastructure", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetInfrastructureResponse")]
        Infrastructure GetInfrastructure();

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetWavelengthsFromOltsFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetWavelengthsFromOltsFilesResponse")]
        System.Collections.Generic.List<string> GetWavelengthsFromOltsFiles(System.Collections.Generic.List<System.Guid> fileIds);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetUserFistNameAndLastName", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetUserFistNameAndLastNameResponse")]
        string GetUserFistNameAndLastName(string userName);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilters", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFiltersResponse")]
        System.Collections.Generic.List<Filter> GetFilters();

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/AddFilter", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/AddFilterResponse")]
        System.Guid AddFilter(string name, FiberizerShared.Filter.FilterParameters parameters);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveFilter", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveFilterResponse")]
        void RemoveFilter(System.Guid filterId);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFilter", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFilterResponse")]
        void UpdateFilter(System.Guid filterId, FiberizerShared.Filter.FilterParameters parameters);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/RenameFilter", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/RenameFilterResponse")]
        void RenameFilter(System.Guid filterId, string name);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateOtdr", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateOtdrResponse")]
        void UpdateOtdr(Otdr otdr);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateRtu", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateRtuResponse")]
        void UpdateRtu(Rtu rtu);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/AddLocation", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/AddLocationResponse")]
        void AddLocation(Location newLocation);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveLocation", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveLocationResponse")]
        void RemoveLocation(System.Collections.Generic.List<System.Guid> locationIds);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateLocation", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateLocationResponse")]
        void UpdateLocation(System.Collections.Generic.List<Location> locations);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/AddCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/AddCableResponse")]
        void AddCable(Cable newCable);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveCableResponse")]
        void RemoveCable(System.Collections.Generic.List<System.Guid> cableIds);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateCableResponse")]
        void UpdateCable(Cable cable);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/AddProtoCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/AddProtoCableResponse")]
        void AddProtoCable(ProtoCable newProtoCable);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveProtoCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveProtoCableResponse")]
        void RemoveProtoCable(System.Collections.Generic.List<System.Guid> protoCableIds);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateProtoCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateProtoCableResponse")]
        void UpdateProtoCable(ProtoCable protoCable);

        [OperationContract(Action="http://tempuri.org/IFiberizerWebDataOperationsService/CreateSamples", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/CreateSamplesResponse")]
        bool CreateSamples();
    }
}

namespace FiberizerCloud.Contracts.LorvarelService
{
    using FiberizerWeb.LorvarelService;

    [ServiceContract(Name = "LorvarelService", Namespace = "http://tempuri.org/")]
    public interface ILorvarelService
    {
        [OperationContract(Action="http://tempuri.org/LorvarelService/GetZipStream", ReplyAction="http://tempuri.org/LorvarelService/GetZipStreamResponse")]
        byte[] GetZipStream(System.Collections.Generic.List<System.Guid> fileIds);

        [OperationContract(Action="http://tempuri.org/LorvarelService/ConvertEverySorFileToCsvAndZip", ReplyAction="http://tempuri.org/LorvarelService/ConvertEverySorFileToCsvAndZipResponse")]
        byte[] ConvertEverySorFileToCsvAndZip(System.Collections.Generic.List<System.Guid> fileIds);

        [OperationContract(Action="http://tempuri.org/LorvarelService/GetCollectionAsZip", ReplyAction="http://tempuri.org/LorvarelService/GetCollectionAsZipResponse")]
        byte[] GetCollectionAsZip(System.Guid collectionId);

        [OperationContract(Action="http://tempuri.org/LorvarelService/CreateCompareMany", ReplyAction="http://tempuri.org/LorvarelService/CreateCompareManyResponse")]
        System.Guid CreateCompareMany(System.Nullable<System.Guid> collectionId, string name, System.Collections.Generic.List<System.Guid> ids);

        [OperationContract(Action="http://tempuri.org/LorvarelService/CreateLinkMap", ReplyAction="http://tempuri.org/LorvarelService/CreateLinkMapResponse")]
        System.Guid CreateLinkMap(System.Nullable<System.Guid> collectionId, string name, System.Collections.Generic.List<System.Guid> ids, double macrobendThreshold);

        [OperationContract(Action="http://tempuri.org/LorvarelService/GenerateBidir", ReplyAction="http://tempuri.org/LorvarelService/GenerateBidirResponse")]
        System.Guid GenerateBidir(System.Nullable<System.Guid> collectionId, FiberizerShared.BidirSource bidirSource);

        [OperationContract(Action="http://tempuri.org/LorvarelService/GetRefreshedCableInstanceParameters", ReplyAction="http://tempuri.org/LorvarelService/GetRefreshedCableInstanceParametersResponse")]
        CableInstanceParameters GetRefreshedCableInstanceParameters(System.Guid cableInstanceFileId);

        [OperationContract(Action="http://tempuri.org/LorvarelService/SetEventLossThreshold", ReplyAction="http://tempuri.org/LorvarelService/SetEventLossThresholdResponse")]
        void SetEventLossThreshold(System.Guid cableInstanceFileId, double eventLossThreshold);

        [OperationContract(Action="http://tempuri.org/LorvarelService/CreateBidirLink", ReplyAction="http://tempuri.org/LorvarelService/CreateBidirLinkResponse")]
        bool CreateBidirLink(System.Collections.Generic.List<FiberizerShared.BidirSource> bidirSources);

        [OperationContract(Action="http://tempuri.org/LorvarelService/GenerateOxScheme", ReplyAction="http://tempuri.org/LorvarelService/GenerateOxSchemeResponse")]
        System.Guid GenerateOxScheme(System.Nullable<System.Guid> collectionId, string name, System.Guid sorId);

        [OperationContract(Action="http://tempuri.org/LorvarelService/CreateRelationFromCableInstanceToSor", ReplyAction="http://tempuri.org/LorvarelService/CreateRelationFromCableInstanceToSorResponse")]
        bool CreateRelationFromCableInstanceToSor(System.Guid cableInstanceId, System.Guid sorId);

        [OperationContract(Action="http://tempuri.org/LorvarelService/GenerateCableInstance", ReplyAction="http://tempuri.org/LorvarelService/GenerateCableInstanceResponse")]
        System.Guid GenerateCableInstance(System.Guid protoCableId, string cableInstanceName, CableInstanceParameters cableInstanceParameters);

        [OperationContract(Action="http://tempuri.org/LorvarelService/GetFirstCableInstanceFileNameHavingProtoFiberId", ReplyAction="http://tempuri.org/LorvarelService/GetFirstCableInstanceFileNameHavingProtoFiberIdResponse")]
        string GetFirstCableInstanceFileNameHavingProtoFiberId(System.Guid protoFiberId);

        [OperationContract(Action="http://tempuri.org/LorvarelService/GenerateCableInstanceReport", ReplyAction="http://tempuri.org/LorvarelService/GenerateCableInstanceReportResponse")]
        System.Guid GenerateCableInstanceReport(string name, System.Guid reportId, System.Guid cableInstanceId, FiberizerShared.ReportGenerator.ReportMedia reportMedia, System.Collections.Generic.Dictionary<string, object> settings, string locale, System.TimeSpan timeZoneOffset);

        [OperationContract(Action="http://tempuri.org/LorvarelService/GetAutomaticSorGenParameters", ReplyAction="http://tempuri.org/LorvarelService/GetAutomaticSorGenParametersResponse")]
        FiberizerShared.SorGenParameters GetAutomaticSorGenParameters(System.Guid schemeId, System.Guid otdrId, double wavelength);

        [OperationContract(Action="http://tempuri.org/LorvarelService/GenerateSor", ReplyAction="http://tempuri.org/LorvarelService/GenerateSorResponse")]
        System.Guid GenerateSor(System.Nullable<System.Guid> collectionId, string sorName, System.Guid fileId, MeasurementParameters measurementParameters, System.Guid otdrId);
    }
}
