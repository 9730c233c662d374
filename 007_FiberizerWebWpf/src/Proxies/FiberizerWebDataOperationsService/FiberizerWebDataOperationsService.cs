namespace FiberizerWeb.FiberizerWebDataOperationsService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="FiberizerWebDataOperationsService.IFiberizerWebDataOperationsService")]
    public interface IFiberizerWebDataOperationsService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/ApplyChangeSet", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/ApplyChangeSetResponse")]
        FiberizerShared.SorCalculateData ApplyChangeSet(System.Guid sorGuid, string changeSet);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/ApplyChangeSet", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/ApplyChangeSetResponse")]
        System.IAsyncResult BeginApplyChangeSet(System.Guid sorGuid, string changeSet, System.AsyncCallback callback, object asyncState);
        
        FiberizerShared.SorCalculateData EndApplyChangeSet(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInAll", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInAllResponse")]
        int GetFilePositionInAll(System.Guid fileId, string orderString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInAll", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInAllResponse")]
        System.IAsyncResult BeginGetFilePositionInAll(System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState);
        
        int EndGetFilePositionInAll(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRoot", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRootResponse")]
        int GetFilePositionInRoot(System.Guid fileId, string orderString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRoot", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRootResponse")]
        System.IAsyncResult BeginGetFilePositionInRoot(System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState);
        
        int EndGetFilePositionInRoot(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInTag", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInTagResponse")]
        int GetFilePositionInTag(System.Guid tagId, System.Guid fileId, string orderString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInTag", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInTagResponse")]
        System.IAsyncResult BeginGetFilePositionInTag(System.Guid tagId, System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState);
        
        int EndGetFilePositionInTag(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInReports", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInReportsResponse")]
        int GetFilePositionInReports(System.Guid fileId, string orderString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInReports", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInReportsResponse")]
        System.IAsyncResult BeginGetFilePositionInReports(System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState);
        
        int EndGetFilePositionInReports(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInReport", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInReportResponse")]
        int GetFilePositionInReport(System.Guid reportId, System.Guid fileId, string orderString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInReport", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInReportResponse")]
        System.IAsyncResult BeginGetFilePositionInReport(System.Guid reportId, System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState);
        
        int EndGetFilePositionInReport(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInProtoCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInProtoCableResponse")]
        int GetFilePositionInProtoCable(System.Guid protoCableId, System.Guid fileId, string orderString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInProtoCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInProtoCableResponse")]
        System.IAsyncResult BeginGetFilePositionInProtoCable(System.Guid protoCableId, System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState);
        
        int EndGetFilePositionInProtoCable(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInOtdr", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInOtdrResponse")]
        int GetFilePositionInOtdr(string opticalModuleSerialNumber, string mainframeId, System.Guid fileId, string orderString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInOtdr", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInOtdrResponse")]
        System.IAsyncResult BeginGetFilePositionInOtdr(string opticalModuleSerialNumber, string mainframeId, System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState);
        
        int EndGetFilePositionInOtdr(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRoute", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRouteResponse")]
        int GetFilePositionInRoute(System.Guid routeId, System.Guid fileId, string orderString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRoute", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRouteResponse")]
        System.IAsyncResult BeginGetFilePositionInRoute(System.Guid routeId, System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState);
        
        int EndGetFilePositionInRoute(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRootRoute", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRootRouteResponse")]
        int GetFilePositionInRootRoute(System.Guid fileId, string orderString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRootRoute", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInRootRouteResponse")]
        System.IAsyncResult BeginGetFilePositionInRootRoute(System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState);
        
        int EndGetFilePositionInRootRoute(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInCableInstances", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInCableInstancesResponse")]
        int GetFilePositionInCableInstances(System.Guid fileId, string orderString);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInCableInstances", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilePositionInCableInstancesResponse")]
        System.IAsyncResult BeginGetFilePositionInCableInstances(System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState);
        
        int EndGetFilePositionInCableInstances(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetAnalyzedChangeSet", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetAnalyzedChangeSetResponse")]
        string GetAnalyzedChangeSet(System.Guid sorId, string changeSet, FiberizerShared.Abstract.AnalyzeSettings settings);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetAnalyzedChangeSet", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetAnalyzedChangeSetResponse")]
        System.IAsyncResult BeginGetAnalyzedChangeSet(System.Guid sorId, string changeSet, FiberizerShared.Abstract.AnalyzeSettings settings, System.AsyncCallback callback, object asyncState);
        
        string EndGetAnalyzedChangeSet(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetAnalyzedFileBody", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetAnalyzedFileBodyResponse")]
        byte[] GetAnalyzedFileBody(System.Guid sorId, FiberizerShared.Abstract.AnalyzeSettings settings);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetAnalyzedFileBody", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetAnalyzedFileBodyResponse")]
        System.IAsyncResult BeginGetAnalyzedFileBody(System.Guid sorId, FiberizerShared.Abstract.AnalyzeSettings settings, System.AsyncCallback callback, object asyncState);
        
        byte[] EndGetAnalyzedFileBody(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UploadFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UploadFilesResponse")]
        FiberizerShared.UploadFilesResult UploadFiles(System.Nullable<System.Guid> collectionId, System.Collections.Generic.List<FiberizerShared.UploadFileModel> files, bool fsSync);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/UploadFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UploadFilesResponse")]
        System.IAsyncResult BeginUploadFiles(System.Nullable<System.Guid> collectionId, System.Collections.Generic.List<FiberizerShared.UploadFileModel> files, bool fsSync, System.AsyncCallback callback, object asyncState);
        
        FiberizerShared.UploadFilesResult EndUploadFiles(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UploadBidirFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UploadBidirFilesResponse")]
        FiberizerShared.UploadBidirFilesResult UploadBidirFiles(System.Nullable<System.Guid> collectionId, System.Collections.Generic.List<FiberizerShared.UploadBidirFileModel> bidirFiles);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/UploadBidirFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UploadBidirFilesResponse")]
        System.IAsyncResult BeginUploadBidirFiles(System.Nullable<System.Guid> collectionId, System.Collections.Generic.List<FiberizerShared.UploadBidirFileModel> bidirFiles, System.AsyncCallback callback, object asyncState);
        
        FiberizerShared.UploadBidirFilesResult EndUploadBidirFiles(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFileBody", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFileBodyResponse")]
        void UpdateFileBody(System.Guid fileId, byte[] body);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFileBody", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFileBodyResponse")]
        System.IAsyncResult BeginUpdateFileBody(System.Guid fileId, byte[] body, System.AsyncCallback callback, object asyncState);
        
        void EndUpdateFileBody(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFileUiParameters", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFileUiParametersResponse")]
        void UpdateFileUiParameters(System.Guid fileId, string uiParameters);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFileUiParameters", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFileUiParametersResponse")]
        System.IAsyncResult BeginUpdateFileUiParameters(System.Guid fileId, string uiParameters, System.AsyncCallback callback, object asyncState);
        
        void EndUpdateFileUiParameters(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetSorFileNames", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetSorFileNamesResponse")]
        System.Collections.Generic.List<FiberizerShared.FileName> GetSorFileNames(System.Guid collectionId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetSorFileNames", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetSorFileNamesResponse")]
        System.IAsyncResult BeginGetSorFileNames(System.Guid collectionId, System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<FiberizerShared.FileName> EndGetSorFileNames(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFileNamesWithExtension", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFileNamesWithExtensionResponse")]
        System.Collections.Generic.List<FiberizerShared.FileFullName> GetFileNamesWithExtension(System.Nullable<System.Guid> collectionId, string extension);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFileNamesWithExtension", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFileNamesWithExtensionResponse")]
        System.IAsyncResult BeginGetFileNamesWithExtension(System.Nullable<System.Guid> collectionId, string extension, System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<FiberizerShared.FileFullName> EndGetFileNamesWithExtension(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/MoveFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/MoveFilesResponse")]
        void MoveFiles(System.Collections.Generic.List<System.Guid> fileIds, System.Nullable<System.Guid> collectionId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/MoveFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/MoveFilesResponse")]
        System.IAsyncResult BeginMoveFiles(System.Collections.Generic.List<System.Guid> fileIds, System.Nullable<System.Guid> collectionId, System.AsyncCallback callback, object asyncState);
        
        void EndMoveFiles(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/AnalyzeFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/AnalyzeFilesResponse")]
        void AnalyzeFiles(System.Collections.Generic.List<System.Guid> shouldBeSorFileIds, FiberizerShared.Abstract.AnalyzeSettings settings);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/AnalyzeFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/AnalyzeFilesResponse")]
        System.IAsyncResult BeginAnalyzeFiles(System.Collections.Generic.List<System.Guid> shouldBeSorFileIds, FiberizerShared.Abstract.AnalyzeSettings settings, System.AsyncCallback callback, object asyncState);
        
        void EndAnalyzeFiles(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/TemplateFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/TemplateFilesResponse")]
        void TemplateFiles(System.Guid templateId, System.Collections.Generic.List<System.Guid> toDirectIds, System.Collections.Generic.List<System.Guid> toInvertIds, FiberizerShared.OtherEndInfo otherEndInfo, FiberizerShared.PonInfo ponInfo);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/TemplateFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/TemplateFilesResponse")]
        System.IAsyncResult BeginTemplateFiles(System.Guid templateId, System.Collections.Generic.List<System.Guid> toDirectIds, System.Collections.Generic.List<System.Guid> toInvertIds, FiberizerShared.OtherEndInfo otherEndInfo, FiberizerShared.PonInfo ponInfo, System.AsyncCallback callback, object asyncState);
        
        void EndTemplateFiles(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/IsNewCableInstanceFileName", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/IsNewCableInstanceFileNameResponse")]
        bool IsNewCableInstanceFileName(string name);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/IsNewCableInstanceFileName", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/IsNewCableInstanceFileNameResponse")]
        System.IAsyncResult BeginIsNewCableInstanceFileName(string name, System.AsyncCallback callback, object asyncState);
        
        bool EndIsNewCableInstanceFileName(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetReportTemplateTagBodyAsync", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetReportTemplateTagBodyAsyncResponse")]
        byte[] GetReportTemplateTagBodyAsync(System.Guid tagId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetReportTemplateTagBodyAsync", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetReportTemplateTagBodyAsyncResponse")]
        System.IAsyncResult BeginGetReportTemplateTagBodyAsync(System.Guid tagId, System.AsyncCallback callback, object asyncState);
        
        byte[] EndGetReportTemplateTagBodyAsync(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateReportBody", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateReportBodyResponse")]
        void UpdateReportBody(System.Guid reportId, byte[] body);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateReportBody", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateReportBodyResponse")]
        System.IAsyncResult BeginUpdateReportBody(System.Guid reportId, byte[] body, System.AsyncCallback callback, object asyncState);
        
        void EndUpdateReportBody(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetStandardComponents", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetStandardComponentsResponse")]
        System.Collections.Generic.List<SchemeEditorShared.V2.Connector> GetStandardComponents();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetStandardComponents", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetStandardComponentsResponse")]
        System.IAsyncResult BeginGetStandardComponents(System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<SchemeEditorShared.V2.Connector> EndGetStandardComponents(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetInfrastructure", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetInfrastructureResponse")]
        Infrastructure GetInfrastructure();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetInfrastructure", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetInfrastructureResponse")]
        System.IAsyncResult BeginGetInfrastructure(System.AsyncCallback callback, object asyncState);
        
        Infrastructure EndGetInfrastructure(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetWavelengthsFromOltsFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetWavelengthsFromOltsFilesResponse")]
        System.Collections.Generic.List<string> GetWavelengthsFromOltsFiles(System.Collections.Generic.List<System.Guid> fileIds);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetWavelengthsFromOltsFiles", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetWavelengthsFromOltsFilesResponse")]
        System.IAsyncResult BeginGetWavelengthsFromOltsFiles(System.Collections.Generic.List<System.Guid> fileIds, System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<string> EndGetWavelengthsFromOltsFiles(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetUserFistNameAndLastName", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetUserFistNameAndLastNameResponse")]
        string GetUserFistNameAndLastName(string userName);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetUserFistNameAndLastName", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetUserFistNameAndLastNameResponse")]
        System.IAsyncResult BeginGetUserFistNameAndLastName(string userName, System.AsyncCallback callback, object asyncState);
        
        string EndGetUserFistNameAndLastName(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilters", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFiltersResponse")]
        System.Collections.Generic.List<Filter> GetFilters();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/GetFilters", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/GetFiltersResponse")]
        System.IAsyncResult BeginGetFilters(System.AsyncCallback callback, object asyncState);
        
        System.Collections.Generic.List<Filter> EndGetFilters(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/AddFilter", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/AddFilterResponse")]
        System.Guid AddFilter(string name, FiberizerShared.Filter.FilterParameters parameters);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/AddFilter", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/AddFilterResponse")]
        System.IAsyncResult BeginAddFilter(string name, FiberizerShared.Filter.FilterParameters parameters, System.AsyncCallback callback, object asyncState);
        
        System.Guid EndAddFilter(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveFilter", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveFilterResponse")]
        void RemoveFilter(System.Guid filterId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveFilter", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveFilterResponse")]
        System.IAsyncResult BeginRemoveFilter(System.Guid filterId, System.AsyncCallback callback, object asyncState);
        
        void EndRemoveFilter(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFilter", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFilterResponse")]
        void UpdateFilter(System.Guid filterId, FiberizerShared.Filter.FilterParameters parameters);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFilter", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateFilterResponse")]
        System.IAsyncResult BeginUpdateFilter(System.Guid filterId, FiberizerShared.Filter.FilterParameters parameters, System.AsyncCallback callback, object asyncState);
        
        void EndUpdateFilter(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/RenameFilter", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/RenameFilterResponse")]
        void RenameFilter(System.Guid filterId, string name);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/RenameFilter", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/RenameFilterResponse")]
        System.IAsyncResult BeginRenameFilter(System.Guid filterId, string name, System.AsyncCallback callback, object asyncState);
        
        void EndRenameFilter(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateOtdr", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateOtdrResponse")]
        void UpdateOtdr(Otdr otdr);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateOtdr", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateOtdrResponse")]
        System.IAsyncResult BeginUpdateOtdr(Otdr otdr, System.AsyncCallback callback, object asyncState);
        
        void EndUpdateOtdr(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateRtu", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateRtuResponse")]
        void UpdateRtu(Rtu rtu);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateRtu", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateRtuResponse")]
        System.IAsyncResult BeginUpdateRtu(Rtu rtu, System.AsyncCallback callback, object asyncState);
        
        void EndUpdateRtu(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/AddLocation", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/AddLocationResponse")]
        void AddLocation(Location newLocation);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/AddLocation", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/AddLocationResponse")]
        System.IAsyncResult BeginAddLocation(Location newLocation, System.AsyncCallback callback, object asyncState);
        
        void EndAddLocation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveLocation", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveLocationResponse")]
        void RemoveLocation(System.Collections.Generic.List<System.Guid> locationIds);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveLocation", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveLocationResponse")]
        System.IAsyncResult BeginRemoveLocation(System.Collections.Generic.List<System.Guid> locationIds, System.AsyncCallback callback, object asyncState);
        
        void EndRemoveLocation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateLocation", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateLocationResponse")]
        void UpdateLocation(System.Collections.Generic.List<Location> locations);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateLocation", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateLocationResponse")]
        System.IAsyncResult BeginUpdateLocation(System.Collections.Generic.List<Location> locations, System.AsyncCallback callback, object asyncState);
        
        void EndUpdateLocation(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/AddCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/AddCableResponse")]
        void AddCable(Cable newCable);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/AddCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/AddCableResponse")]
        System.IAsyncResult BeginAddCable(Cable newCable, System.AsyncCallback callback, object asyncState);
        
        void EndAddCable(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveCableResponse")]
        void RemoveCable(System.Collections.Generic.List<System.Guid> cableIds);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveCableResponse")]
        System.IAsyncResult BeginRemoveCable(System.Collections.Generic.List<System.Guid> cableIds, System.AsyncCallback callback, object asyncState);
        
        void EndRemoveCable(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateCableResponse")]
        void UpdateCable(Cable cable);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateCableResponse")]
        System.IAsyncResult BeginUpdateCable(Cable cable, System.AsyncCallback callback, object asyncState);
        
        void EndUpdateCable(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/AddProtoCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/AddProtoCableResponse")]
        void AddProtoCable(ProtoCable newProtoCable);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/AddProtoCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/AddProtoCableResponse")]
        System.IAsyncResult BeginAddProtoCable(ProtoCable newProtoCable, System.AsyncCallback callback, object asyncState);
        
        void EndAddProtoCable(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveProtoCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveProtoCableResponse")]
        void RemoveProtoCable(System.Collections.Generic.List<System.Guid> protoCableIds);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveProtoCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/RemoveProtoCableResponse")]
        System.IAsyncResult BeginRemoveProtoCable(System.Collections.Generic.List<System.Guid> protoCableIds, System.AsyncCallback callback, object asyncState);
        
        void EndRemoveProtoCable(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateProtoCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateProtoCableResponse")]
        void UpdateProtoCable(ProtoCable protoCable);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateProtoCable", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/UpdateProtoCableResponse")]
        System.IAsyncResult BeginUpdateProtoCable(ProtoCable protoCable, System.AsyncCallback callback, object asyncState);
        
        void EndUpdateProtoCable(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IFiberizerWebDataOperationsService/CreateSamples", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/CreateSamplesResponse")]
        bool CreateSamples();
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/IFiberizerWebDataOperationsService/CreateSamples", ReplyAction="http://tempuri.org/IFiberizerWebDataOperationsService/CreateSamplesResponse")]
        System.IAsyncResult BeginCreateSamples(System.AsyncCallback callback, object asyncState);
        
        bool EndCreateSamples(System.IAsyncResult result);
    }
}
