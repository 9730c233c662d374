// The service contract of LorvarelServiceClient (Reference.cs), as svcutil writes it: the operations the client calls on its channel.
namespace FiberizerWeb.LorvarelService {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="LorvarelService.LorvarelService")]
    public interface LorvarelService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/GetZipStream", ReplyAction="http://tempuri.org/LorvarelService/GetZipStreamResponse")]
        byte[] GetZipStream(System.Collections.Generic.List<System.Guid> fileIds);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/GetZipStream", ReplyAction="http://tempuri.org/LorvarelService/GetZipStreamResponse")]
        System.IAsyncResult BeginGetZipStream(System.Collections.Generic.List<System.Guid> fileIds, System.AsyncCallback callback, object asyncState);
        
        byte[] EndGetZipStream(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/ConvertEverySorFileToCsvAndZip", ReplyAction="http://tempuri.org/LorvarelService/ConvertEverySorFileToCsvAndZipResponse")]
        byte[] ConvertEverySorFileToCsvAndZip(System.Collections.Generic.List<System.Guid> fileIds);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/ConvertEverySorFileToCsvAndZip", ReplyAction="http://tempuri.org/LorvarelService/ConvertEverySorFileToCsvAndZipResponse")]
        System.IAsyncResult BeginConvertEverySorFileToCsvAndZip(System.Collections.Generic.List<System.Guid> fileIds, System.AsyncCallback callback, object asyncState);
        
        byte[] EndConvertEverySorFileToCsvAndZip(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/GetCollectionAsZip", ReplyAction="http://tempuri.org/LorvarelService/GetCollectionAsZipResponse")]
        byte[] GetCollectionAsZip(System.Guid collectionId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/GetCollectionAsZip", ReplyAction="http://tempuri.org/LorvarelService/GetCollectionAsZipResponse")]
        System.IAsyncResult BeginGetCollectionAsZip(System.Guid collectionId, System.AsyncCallback callback, object asyncState);
        
        byte[] EndGetCollectionAsZip(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/CreateCompareMany", ReplyAction="http://tempuri.org/LorvarelService/CreateCompareManyResponse")]
        System.Guid CreateCompareMany(System.Nullable<System.Guid> collectionId, string name, System.Collections.Generic.List<System.Guid> ids);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/CreateCompareMany", ReplyAction="http://tempuri.org/LorvarelService/CreateCompareManyResponse")]
        System.IAsyncResult BeginCreateCompareMany(System.Nullable<System.Guid> collectionId, string name, System.Collections.Generic.List<System.Guid> ids, System.AsyncCallback callback, object asyncState);
        
        System.Guid EndCreateCompareMany(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/CreateLinkMap", ReplyAction="http://tempuri.org/LorvarelService/CreateLinkMapResponse")]
        System.Guid CreateLinkMap(System.Nullable<System.Guid> collectionId, string name, System.Collections.Generic.List<System.Guid> ids, double macrobendThreshold);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/CreateLinkMap", ReplyAction="http://tempuri.org/LorvarelService/CreateLinkMapResponse")]
        System.IAsyncResult BeginCreateLinkMap(System.Nullable<System.Guid> collectionId, string name, System.Collections.Generic.List<System.Guid> ids, double macrobendThreshold, System.AsyncCallback callback, object asyncState);
        
        System.Guid EndCreateLinkMap(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/GenerateBidir", ReplyAction="http://tempuri.org/LorvarelService/GenerateBidirResponse")]
        System.Guid GenerateBidir(System.Nullable<System.Guid> collectionId, FiberizerShared.BidirSource bidirSource);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/GenerateBidir", ReplyAction="http://tempuri.org/LorvarelService/GenerateBidirResponse")]
        System.IAsyncResult BeginGenerateBidir(System.Nullable<System.Guid> collectionId, FiberizerShared.BidirSource bidirSource, System.AsyncCallback callback, object asyncState);
        
        System.Guid EndGenerateBidir(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/GetRefreshedCableInstanceParameters", ReplyAction="http://tempuri.org/LorvarelService/GetRefreshedCableInstanceParametersResponse")]
        CableInstanceParameters GetRefreshedCableInstanceParameters(System.Guid cableInstanceFileId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/GetRefreshedCableInstanceParameters", ReplyAction="http://tempuri.org/LorvarelService/GetRefreshedCableInstanceParametersResponse")]
        System.IAsyncResult BeginGetRefreshedCableInstanceParameters(System.Guid cableInstanceFileId, System.AsyncCallback callback, object asyncState);
        
        CableInstanceParameters EndGetRefreshedCableInstanceParameters(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/SetEventLossThreshold", ReplyAction="http://tempuri.org/LorvarelService/SetEventLossThresholdResponse")]
        void SetEventLossThreshold(System.Guid cableInstanceFileId, double eventLossThreshold);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/SetEventLossThreshold", ReplyAction="http://tempuri.org/LorvarelService/SetEventLossThresholdResponse")]
        System.IAsyncResult BeginSetEventLossThreshold(System.Guid cableInstanceFileId, double eventLossThreshold, System.AsyncCallback callback, object asyncState);
        
        void EndSetEventLossThreshold(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/CreateBidirLink", ReplyAction="http://tempuri.org/LorvarelService/CreateBidirLinkResponse")]
        bool CreateBidirLink(System.Collections.Generic.List<FiberizerShared.BidirSource> bidirSources);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/CreateBidirLink", ReplyAction="http://tempuri.org/LorvarelService/CreateBidirLinkResponse")]
        System.IAsyncResult BeginCreateBidirLink(System.Collections.Generic.List<FiberizerShared.BidirSource> bidirSources, System.AsyncCallback callback, object asyncState);
        
        bool EndCreateBidirLink(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/GenerateOxScheme", ReplyAction="http://tempuri.org/LorvarelService/GenerateOxSchemeResponse")]
        System.Guid GenerateOxScheme(System.Nullable<System.Guid> collectionId, string name, System.Guid sorId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/GenerateOxScheme", ReplyAction="http://tempuri.org/LorvarelService/GenerateOxSchemeResponse")]
        System.IAsyncResult BeginGenerateOxScheme(System.Nullable<System.Guid> collectionId, string name, System.Guid sorId, System.AsyncCallback callback, object asyncState);
        
        System.Guid EndGenerateOxScheme(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/CreateRelationFromCableInstanceToSor", ReplyAction="http://tempuri.org/LorvarelService/CreateRelationFromCableInstanceToSorResponse")]
        bool CreateRelationFromCableInstanceToSor(System.Guid cableInstanceId, System.Guid sorId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/CreateRelationFromCableInstanceToSor", ReplyAction="http://tempuri.org/LorvarelService/CreateRelationFromCableInstanceToSorResponse")]
        System.IAsyncResult BeginCreateRelationFromCableInstanceToSor(System.Guid cableInstanceId, System.Guid sorId, System.AsyncCallback callback, object asyncState);
        
        bool EndCreateRelationFromCableInstanceToSor(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/GenerateCableInstance", ReplyAction="http://tempuri.org/LorvarelService/GenerateCableInstanceResponse")]
        System.Guid GenerateCableInstance(System.Guid protoCableId, string cableInstanceName, CableInstanceParameters cableInstanceParameters);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/GenerateCableInstance", ReplyAction="http://tempuri.org/LorvarelService/GenerateCableInstanceResponse")]
        System.IAsyncResult BeginGenerateCableInstance(System.Guid protoCableId, string cableInstanceName, CableInstanceParameters cableInstanceParameters, System.AsyncCallback callback, object asyncState);
        
        System.Guid EndGenerateCableInstance(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/GetFirstCableInstanceFileNameHavingProtoFiberId", ReplyAction="http://tempuri.org/LorvarelService/GetFirstCableInstanceFileNameHavingProtoFiberIdResponse")]
        string GetFirstCableInstanceFileNameHavingProtoFiberId(System.Guid protoFiberId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/GetFirstCableInstanceFileNameHavingProtoFiberId", ReplyAction="http://tempuri.org/LorvarelService/GetFirstCableInstanceFileNameHavingProtoFiberIdResponse")]
        System.IAsyncResult BeginGetFirstCableInstanceFileNameHavingProtoFiberId(System.Guid protoFiberId, System.AsyncCallback callback, object asyncState);
        
        string EndGetFirstCableInstanceFileNameHavingProtoFiberId(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/GenerateCableInstanceReport", ReplyAction="http://tempuri.org/LorvarelService/GenerateCableInstanceReportResponse")]
        System.Guid GenerateCableInstanceReport(string name, System.Guid reportId, System.Guid cableInstanceId, FiberizerShared.ReportGenerator.ReportMedia reportMedia, System.Collections.Generic.Dictionary<string, object> settings, string locale, System.TimeSpan timeZoneOffset);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/GenerateCableInstanceReport", ReplyAction="http://tempuri.org/LorvarelService/GenerateCableInstanceReportResponse")]
        System.IAsyncResult BeginGenerateCableInstanceReport(string name, System.Guid reportId, System.Guid cableInstanceId, FiberizerShared.ReportGenerator.ReportMedia reportMedia, System.Collections.Generic.Dictionary<string, object> settings, string locale, System.TimeSpan timeZoneOffset, System.AsyncCallback callback, object asyncState);
        
        System.Guid EndGenerateCableInstanceReport(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/GetAutomaticSorGenParameters", ReplyAction="http://tempuri.org/LorvarelService/GetAutomaticSorGenParametersResponse")]
        FiberizerShared.SorGenParameters GetAutomaticSorGenParameters(System.Guid schemeId, System.Guid otdrId, double wavelength);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/GetAutomaticSorGenParameters", ReplyAction="http://tempuri.org/LorvarelService/GetAutomaticSorGenParametersResponse")]
        System.IAsyncResult BeginGetAutomaticSorGenParameters(System.Guid schemeId, System.Guid otdrId, double wavelength, System.AsyncCallback callback, object asyncState);
        
        FiberizerShared.SorGenParameters EndGetAutomaticSorGenParameters(System.IAsyncResult result);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LorvarelService/GenerateSor", ReplyAction="http://tempuri.org/LorvarelService/GenerateSorResponse")]
        System.Guid GenerateSor(System.Nullable<System.Guid> collectionId, string sorName, System.Guid fileId, MeasurementParameters measurementParameters, System.Guid otdrId);
        
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://tempuri.org/LorvarelService/GenerateSor", ReplyAction="http://tempuri.org/LorvarelService/GenerateSorResponse")]
        System.IAsyncResult BeginGenerateSor(System.Nullable<System.Guid> collectionId, string sorName, System.Guid fileId, MeasurementParameters measurementParameters, System.Guid otdrId, System.AsyncCallback callback, object asyncState);
        
        System.Guid EndGenerateSor(System.IAsyncResult result);
    }
}
