namespace FiberizerWeb.FiberizerWebDataOperationsService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class FiberizerWebDataOperationsServiceClient : System.ServiceModel.ClientBase<FiberizerWebDataOperationsService.IFiberizerWebDataOperationsService>, FiberizerWebDataOperationsService.IFiberizerWebDataOperationsService {
        
        private BeginOperationDelegate onBeginApplyChangeSetDelegate;
        
        private EndOperationDelegate onEndApplyChangeSetDelegate;
        
        private System.Threading.SendOrPostCallback onApplyChangeSetCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetFilePositionInAllDelegate;
        
        private EndOperationDelegate onEndGetFilePositionInAllDelegate;
        
        private System.Threading.SendOrPostCallback onGetFilePositionInAllCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetFilePositionInRootDelegate;
        
        private EndOperationDelegate onEndGetFilePositionInRootDelegate;
        
        private System.Threading.SendOrPostCallback onGetFilePositionInRootCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetFilePositionInTagDelegate;
        
        private EndOperationDelegate onEndGetFilePositionInTagDelegate;
        
        private System.Threading.SendOrPostCallback onGetFilePositionInTagCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetFilePositionInReportsDelegate;
        
        private EndOperationDelegate onEndGetFilePositionInReportsDelegate;
        
        private System.Threading.SendOrPostCallback onGetFilePositionInReportsCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetFilePositionInReportDelegate;
        
        private EndOperationDelegate onEndGetFilePositionInReportDelegate;
        
        private System.Threading.SendOrPostCallback onGetFilePositionInReportCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetFilePositionInProtoCableDelegate;
        
        private EndOperationDelegate onEndGetFilePositionInProtoCableDelegate;
        
        private System.Threading.SendOrPostCallback onGetFilePositionInProtoCableCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetFilePositionInOtdrDelegate;
        
        private EndOperationDelegate onEndGetFilePositionInOtdrDelegate;
        
        private System.Threading.SendOrPostCallback onGetFilePositionInOtdrCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetFilePositionInRouteDelegate;
        
        private EndOperationDelegate onEndGetFilePositionInRouteDelegate;
        
        private System.Threading.SendOrPostCallback onGetFilePositionInRouteCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetFilePositionInRootRouteDelegate;
        
        private EndOperationDelegate onEndGetFilePositionInRootRouteDelegate;
        
        private System.Threading.SendOrPostCallback onGetFilePositionInRootRouteCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetFilePositionInCableInstancesDelegate;
        
        private EndOperationDelegate onEndGetFilePositionInCableInstancesDelegate;
        
        private System.Threading.SendOrPostCallback onGetFilePositionInCableInstancesCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetAnalyzedChangeSetDelegate;
        
        private EndOperationDelegate onEndGetAnalyzedChangeSetDelegate;
        
        private System.Threading.SendOrPostCallback onGetAnalyzedChangeSetCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetAnalyzedFileBodyDelegate;
        
        private EndOperationDelegate onEndGetAnalyzedFileBodyDelegate;
        
        private System.Threading.SendOrPostCallback onGetAnalyzedFileBodyCompletedDelegate;
        
        private BeginOperationDelegate onBeginUploadFilesDelegate;
        
        private EndOperationDelegate onEndUploadFilesDelegate;
        
        private System.Threading.SendOrPostCallback onUploadFilesCompletedDelegate;
        
        private BeginOperationDelegate onBeginUploadBidirFilesDelegate;
        
        private EndOperationDelegate onEndUploadBidirFilesDelegate;
        
        private System.Threading.SendOrPostCallback onUploadBidirFilesCompletedDelegate;
        
        private BeginOperationDelegate onBeginUpdateFileBodyDelegate;
        
        private EndOperationDelegate onEndUpdateFileBodyDelegate;
        
        private System.Threading.SendOrPostCallback onUpdateFileBodyCompletedDelegate;
        
        private BeginOperationDelegate onBeginUpdateFileUiParametersDelegate;
        
        private EndOperationDelegate onEndUpdateFileUiParametersDelegate;
        
        private System.Threading.SendOrPostCallback onUpdateFileUiParametersCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetSorFileNamesDelegate;
        
        private EndOperationDelegate onEndGetSorFileNamesDelegate;
        
        private System.Threading.SendOrPostCallback onGetSorFileNamesCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetFileNamesWithExtensionDelegate;
        
        private EndOperationDelegate onEndGetFileNamesWithExtensionDelegate;
        
        private System.Threading.SendOrPostCallback onGetFileNamesWithExtensionCompletedDelegate;
        
        private BeginOperationDelegate onBeginMoveFilesDelegate;
        
        private EndOperationDelegate onEndMoveFilesDelegate;
        
        private System.Threading.SendOrPostCallback onMoveFilesCompletedDelegate;
        
        private BeginOperationDelegate onBeginAnalyzeFilesDelegate;
        
        private EndOperationDelegate onEndAnalyzeFilesDelegate;
        
        private System.Threading.SendOrPostCallback onAnalyzeFilesCompletedDelegate;
        
        private BeginOperationDelegate onBeginTemplateFilesDelegate;
        
        private EndOperationDelegate onEndTemplateFilesDelegate;
        
        private System.Threading.SendOrPostCallback onTemplateFilesCompletedDelegate;
        
        private BeginOperationDelegate onBeginIsNewCableInstanceFileNameDelegate;
        
        private EndOperationDelegate onEndIsNewCableInstanceFileNameDelegate;
        
        private System.Threading.SendOrPostCallback onIsNewCableInstanceFileNameCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetReportTemplateTagBodyAsyncDelegate;
        
        private EndOperationDelegate onEndGetReportTemplateTagBodyAsyncDelegate;
        
        private System.Threading.SendOrPostCallback onGetReportTemplateTagBodyAsyncCompletedDelegate;
        
        private BeginOperationDelegate onBeginUpdateReportBodyDelegate;
        
        private EndOperationDelegate onEndUpdateReportBodyDelegate;
        
        private System.Threading.SendOrPostCallback onUpdateReportBodyCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetStandardComponentsDelegate;
        
        private EndOperationDelegate onEndGetStandardComponentsDelegate;
        
        private System.Threading.SendOrPostCallback onGetStandardComponentsCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetInfrastructureDelegate;
        
        private EndOperationDelegate onEndGetInfrastructureDelegate;
        
        private System.Threading.SendOrPostCallback onGetInfrastructureCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetWavelengthsFromOltsFilesDelegate;
        
        private EndOperationDelegate onEndGetWavelengthsFromOltsFilesDelegate;
        
        private System.Threading.SendOrPostCallback onGetWavelengthsFromOltsFilesCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetUserFistNameAndLastNameDelegate;
        
        private EndOperationDelegate onEndGetUserFistNameAndLastNameDelegate;
        
        private System.Threading.SendOrPostCallback onGetUserFistNameAndLastNameCompletedDelegate;
        
        private BeginOperationDelegate onBeginGetFiltersDelegate;
        
        private EndOperationDelegate onEndGetFiltersDelegate;
        
        private System.Threading.SendOrPostCallback onGetFiltersCompletedDelegate;
        
        private BeginOperationDelegate onBeginAddFilterDelegate;
        
        private EndOperationDelegate onEndAddFilterDelegate;
        
        private System.Threading.SendOrPostCallback onAddFilterCompletedDelegate;
        
        private BeginOperationDelegate onBeginRemoveFilterDelegate;
        
        private EndOperationDelegate onEndRemoveFilterDelegate;
        
        private System.Threading.SendOrPostCallback onRemoveFilterCompletedDelegate;
        
        private BeginOperationDelegate onBeginUpdateFilterDelegate;
        
        private EndOperationDelegate onEndUpdateFilterDelegate;
        
        private System.Threading.SendOrPostCallback onUpdateFilterCompletedDelegate;
        
        private BeginOperationDelegate onBeginRenameFilterDelegate;
        
        private EndOperationDelegate onEndRenameFilterDelegate;
        
        private System.Threading.SendOrPostCallback onRenameFilterCompletedDelegate;
        
        private BeginOperationDelegate onBeginUpdateOtdrDelegate;
        
        private EndOperationDelegate onEndUpdateOtdrDelegate;
        
        private System.Threading.SendOrPostCallback onUpdateOtdrCompletedDelegate;
        
        private BeginOperationDelegate onBeginUpdateRtuDelegate;
        
        private EndOperationDelegate onEndUpdateRtuDelegate;
        
        private System.Threading.SendOrPostCallback onUpdateRtuCompletedDelegate;
        
        private BeginOperationDelegate onBeginAddLocationDelegate;
        
        private EndOperationDelegate onEndAddLocationDelegate;
        
        private System.Threading.SendOrPostCallback onAddLocationCompletedDelegate;
        
        private BeginOperationDelegate onBeginRemoveLocationDelegate;
        
        private EndOperationDelegate onEndRemoveLocationDelegate;
        
        private System.Threading.SendOrPostCallback onRemoveLocationCompletedDelegate;
        
        private BeginOperationDelegate onBeginUpdateLocationDelegate;
        
        private EndOperationDelegate onEndUpdateLocationDelegate;
        
        private System.Threading.SendOrPostCallback onUpdateLocationCompletedDelegate;
        
        private BeginOperationDelegate onBeginAddCableDelegate;
        
        private EndOperationDelegate onEndAddCableDelegate;
        
        private System.Threading.SendOrPostCallback onAddCableCompletedDelegate;
        
        private BeginOperationDelegate onBeginRemoveCableDelegate;
        
        private EndOperationDelegate onEndRemoveCableDelegate;
        
        private System.Threading.SendOrPostCallback onRemoveCableCompletedDelegate;
        
        private BeginOperationDelegate onBeginUpdateCableDelegate;
        
        private EndOperationDelegate onEndUpdateCableDelegate;
        
        private System.Threading.SendOrPostCallback onUpdateCableCompletedDelegate;
        
        private BeginOperationDelegate onBeginAddProtoCableDelegate;
        
        private EndOperationDelegate onEndAddProtoCableDelegate;
        
        private System.Threading.SendOrPostCallback onAddProtoCableCompletedDelegate;
        
        private BeginOperationDelegate onBeginRemoveProtoCableDelegate;
        
        private EndOperationDelegate onEndRemoveProtoCableDelegate;
        
        private System.Threading.SendOrPostCallback onRemoveProtoCableCompletedDelegate;
        
        private BeginOperationDelegate onBeginUpdateProtoCableDelegate;
        
        private EndOperationDelegate onEndUpdateProtoCableDelegate;
        
        private System.Threading.SendOrPostCallback onUpdateProtoCableCompletedDelegate;
        
        private BeginOperationDelegate onBeginCreateSamplesDelegate;
        
        private EndOperationDelegate onEndCreateSamplesDelegate;
        
        private System.Threading.SendOrPostCallback onCreateSamplesCompletedDelegate;
        
        public FiberizerWebDataOperationsServiceClient() {
        }
        
        public FiberizerWebDataOperationsServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public FiberizerWebDataOperationsServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FiberizerWebDataOperationsServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FiberizerWebDataOperationsServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public event System.EventHandler<ApplyChangeSetCompletedEventArgs> ApplyChangeSetCompleted;
        
        public event System.EventHandler<GetFilePositionInAllCompletedEventArgs> GetFilePositionInAllCompleted;
        
        public event System.EventHandler<GetFilePositionInRootCompletedEventArgs> GetFilePositionInRootCompleted;
        
        public event System.EventHandler<GetFilePositionInTagCompletedEventArgs> GetFilePositionInTagCompleted;
        
        public event System.EventHandler<GetFilePositionInReportsCompletedEventArgs> GetFilePositionInReportsCompleted;
        
        public event System.EventHandler<GetFilePositionInReportCompletedEventArgs> GetFilePositionInReportCompleted;
        
        public event System.EventHandler<GetFilePositionInProtoCableCompletedEventArgs> GetFilePositionInProtoCableCompleted;
        
        public event System.EventHandler<GetFilePositionInOtdrCompletedEventArgs> GetFilePositionInOtdrCompleted;
        
        public event System.EventHandler<GetFilePositionInRouteCompletedEventArgs> GetFilePositionInRouteCompleted;
        
        public event System.EventHandler<GetFilePositionInRootRouteCompletedEventArgs> GetFilePositionInRootRouteCompleted;
        
        public event System.EventHandler<GetFilePositionInCableInstancesCompletedEventArgs> GetFilePositionInCableInstancesCompleted;
        
        public event System.EventHandler<GetAnalyzedChangeSetCompletedEventArgs> GetAnalyzedChangeSetCompleted;
        
        public event System.EventHandler<GetAnalyzedFileBodyCompletedEventArgs> GetAnalyzedFileBodyCompleted;
        
        public event System.EventHandler<UploadFilesCompletedEventArgs> UploadFilesCompleted;
        
        public event System.EventHandler<UploadBidirFilesCompletedEventArgs> UploadBidirFilesCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UpdateFileBodyCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UpdateFileUiParametersCompleted;
        
        public event System.EventHandler<GetSorFileNamesCompletedEventArgs> GetSorFileNamesCompleted;
        
        public event System.EventHandler<GetFileNamesWithExtensionCompletedEventArgs> GetFileNamesWithExtensionCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> MoveFilesCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> AnalyzeFilesCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> TemplateFilesCompleted;
        
        public event System.EventHandler<IsNewCableInstanceFileNameCompletedEventArgs> IsNewCableInstanceFileNameCompleted;
        
        public event System.EventHandler<GetReportTemplateTagBodyAsyncCompletedEventArgs> GetReportTemplateTagBodyAsyncCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UpdateReportBodyCompleted;
        
        public event System.EventHandler<GetStandardComponentsCompletedEventArgs> GetStandardComponentsCompleted;
        
        public event System.EventHandler<GetInfrastructureCompletedEventArgs> GetInfrastructureCompleted;
        
        public event System.EventHandler<GetWavelengthsFromOltsFilesCompletedEventArgs> GetWavelengthsFromOltsFilesCompleted;
        
        public event System.EventHandler<GetUserFistNameAndLastNameCompletedEventArgs> GetUserFistNameAndLastNameCompleted;
        
        public event System.EventHandler<GetFiltersCompletedEventArgs> GetFiltersCompleted;
        
        public event System.EventHandler<AddFilterCompletedEventArgs> AddFilterCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> RemoveFilterCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UpdateFilterCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> RenameFilterCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UpdateOtdrCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UpdateRtuCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> AddLocationCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> RemoveLocationCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UpdateLocationCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> AddCableCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> RemoveCableCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UpdateCableCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> AddProtoCableCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> RemoveProtoCableCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> UpdateProtoCableCompleted;
        
        public event System.EventHandler<CreateSamplesCompletedEventArgs> CreateSamplesCompleted;
        
        public global::FiberizerShared.SorCalculateData ApplyChangeSet(System.Guid sorGuid, string changeSet) {
            return base.Channel.ApplyChangeSet(sorGuid, changeSet);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginApplyChangeSet(System.Guid sorGuid, string changeSet, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginApplyChangeSet(sorGuid, changeSet, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public global::FiberizerShared.SorCalculateData EndApplyChangeSet(System.IAsyncResult result) {
            return base.Channel.EndApplyChangeSet(result);
        }
        
        private System.IAsyncResult OnBeginApplyChangeSet(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid sorGuid = ((System.Guid)(inValues[0]));
            string changeSet = ((string)(inValues[1]));
            return this.BeginApplyChangeSet(sorGuid, changeSet, callback, asyncState);
        }
        
        private object[] OnEndApplyChangeSet(System.IAsyncResult result) {
            global::FiberizerShared.SorCalculateData retVal = this.EndApplyChangeSet(result);
            return new object[] {
                    retVal};
        }
        
        private void OnApplyChangeSetCompleted(object state) {
            if ((this.ApplyChangeSetCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.ApplyChangeSetCompleted(this, new ApplyChangeSetCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ApplyChangeSetAsync(System.Guid sorGuid, string changeSet) {
            this.ApplyChangeSetAsync(sorGuid, changeSet, null);
        }
        
        public void ApplyChangeSetAsync(System.Guid sorGuid, string changeSet, object userState) {
            if ((this.onBeginApplyChangeSetDelegate == null)) {
                this.onBeginApplyChangeSetDelegate = new BeginOperationDelegate(this.OnBeginApplyChangeSet);
            }
            if ((this.onEndApplyChangeSetDelegate == null)) {
                this.onEndApplyChangeSetDelegate = new EndOperationDelegate(this.OnEndApplyChangeSet);
            }
            if ((this.onApplyChangeSetCompletedDelegate == null)) {
                this.onApplyChangeSetCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnApplyChangeSetCompleted);
            }
            base.InvokeAsync(this.onBeginApplyChangeSetDelegate, new object[] {
                        sorGuid,
                        changeSet}, this.onEndApplyChangeSetDelegate, this.onApplyChangeSetCompletedDelegate, userState);
        }
        
        public int GetFilePositionInAll(System.Guid fileId, string orderString) {
            return base.Channel.GetFilePositionInAll(fileId, orderString);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFilePositionInAll(System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFilePositionInAll(fileId, orderString, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndGetFilePositionInAll(System.IAsyncResult result) {
            return base.Channel.EndGetFilePositionInAll(result);
        }
        
        private System.IAsyncResult OnBeginGetFilePositionInAll(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid fileId = ((System.Guid)(inValues[0]));
            string orderString = ((string)(inValues[1]));
            return this.BeginGetFilePositionInAll(fileId, orderString, callback, asyncState);
        }
        
        private object[] OnEndGetFilePositionInAll(System.IAsyncResult result) {
            int retVal = this.EndGetFilePositionInAll(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFilePositionInAllCompleted(object state) {
            if ((this.GetFilePositionInAllCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetFilePositionInAllCompleted(this, new GetFilePositionInAllCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFilePositionInAllAsync(System.Guid fileId, string orderString) {
            this.GetFilePositionInAllAsync(fileId, orderString, null);
        }
        
        public void GetFilePositionInAllAsync(System.Guid fileId, string orderString, object userState) {
            if ((this.onBeginGetFilePositionInAllDelegate == null)) {
                this.onBeginGetFilePositionInAllDelegate = new BeginOperationDelegate(this.OnBeginGetFilePositionInAll);
            }
            if ((this.onEndGetFilePositionInAllDelegate == null)) {
                this.onEndGetFilePositionInAllDelegate = new EndOperationDelegate(this.OnEndGetFilePositionInAll);
            }
            if ((this.onGetFilePositionInAllCompletedDelegate == null)) {
                this.onGetFilePositionInAllCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFilePositionInAllCompleted);
            }
            base.InvokeAsync(this.onBeginGetFilePositionInAllDelegate, new object[] {
                        fileId,
                        orderString}, this.onEndGetFilePositionInAllDelegate, this.onGetFilePositionInAllCompletedDelegate, userState);
        }
        
        public int GetFilePositionInRoot(System.Guid fileId, string orderString) {
            return base.Channel.GetFilePositionInRoot(fileId, orderString);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFilePositionInRoot(System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFilePositionInRoot(fileId, orderString, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndGetFilePositionInRoot(System.IAsyncResult result) {
            return base.Channel.EndGetFilePositionInRoot(result);
        }
        
        private System.IAsyncResult OnBeginGetFilePositionInRoot(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid fileId = ((System.Guid)(inValues[0]));
            string orderString = ((string)(inValues[1]));
            return this.BeginGetFilePositionInRoot(fileId, orderString, callback, asyncState);
        }
        
        private object[] OnEndGetFilePositionInRoot(System.IAsyncResult result) {
            int retVal = this.EndGetFilePositionInRoot(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFilePositionInRootCompleted(object state) {
            if ((this.GetFilePositionInRootCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetFilePositionInRootCompleted(this, new GetFilePositionInRootCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFilePositionInRootAsync(System.Guid fileId, string orderString) {
            this.GetFilePositionInRootAsync(fileId, orderString, null);
        }
        
        public void GetFilePositionInRootAsync(System.Guid fileId, string orderString, object userState) {
            if ((this.onBeginGetFilePositionInRootDelegate == null)) {
                this.onBeginGetFilePositionInRootDelegate = new BeginOperationDelegate(this.OnBeginGetFilePositionInRoot);
            }
            if ((this.onEndGetFilePositionInRootDelegate == null)) {
                this.onEndGetFilePositionInRootDelegate = new EndOperationDelegate(this.OnEndGetFilePositionInRoot);
            }
            if ((this.onGetFilePositionInRootCompletedDelegate == null)) {
                this.onGetFilePositionInRootCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFilePositionInRootCompleted);
            }
            base.InvokeAsync(this.onBeginGetFilePositionInRootDelegate, new object[] {
                        fileId,
                        orderString}, this.onEndGetFilePositionInRootDelegate, this.onGetFilePositionInRootCompletedDelegate, userState);
        }
        
        public int GetFilePositionInTag(System.Guid tagId, System.Guid fileId, string orderString) {
            return base.Channel.GetFilePositionInTag(tagId, fileId, orderString);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFilePositionInTag(System.Guid tagId, System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFilePositionInTag(tagId, fileId, orderString, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndGetFilePositionInTag(System.IAsyncResult result) {
            return base.Channel.EndGetFilePositionInTag(result);
        }
        
        private System.IAsyncResult OnBeginGetFilePositionInTag(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid tagId = ((System.Guid)(inValues[0]));
            System.Guid fileId = ((System.Guid)(inValues[1]));
            string orderString = ((string)(inValues[2]));
            return this.BeginGetFilePositionInTag(tagId, fileId, orderString, callback, asyncState);
        }
        
        private object[] OnEndGetFilePositionInTag(System.IAsyncResult result) {
            int retVal = this.EndGetFilePositionInTag(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFilePositionInTagCompleted(object state) {
            if ((this.GetFilePositionInTagCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetFilePositionInTagCompleted(this, new GetFilePositionInTagCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFilePositionInTagAsync(System.Guid tagId, System.Guid fileId, string orderString) {
            this.GetFilePositionInTagAsync(tagId, fileId, orderString, null);
        }
        
        public void GetFilePositionInTagAsync(System.Guid tagId, System.Guid fileId, string orderString, object userState) {
            if ((this.onBeginGetFilePositionInTagDelegate == null)) {
                this.onBeginGetFilePositionInTagDelegate = new BeginOperationDelegate(this.OnBeginGetFilePositionInTag);
            }
            if ((this.onEndGetFilePositionInTagDelegate == null)) {
                this.onEndGetFilePositionInTagDelegate = new EndOperationDelegate(this.OnEndGetFilePositionInTag);
            }
            if ((this.onGetFilePositionInTagCompletedDelegate == null)) {
                this.onGetFilePositionInTagCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFilePositionInTagCompleted);
            }
            base.InvokeAsync(this.onBeginGetFilePositionInTagDelegate, new object[] {
                        tagId,
                        fileId,
                        orderString}, this.onEndGetFilePositionInTagDelegate, this.onGetFilePositionInTagCompletedDelegate, userState);
        }
        
        public int GetFilePositionInReports(System.Guid fileId, string orderString) {
            return base.Channel.GetFilePositionInReports(fileId, orderString);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFilePositionInReports(System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFilePositionInReports(fileId, orderString, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndGetFilePositionInReports(System.IAsyncResult result) {
            return base.Channel.EndGetFilePositionInReports(result);
        }
        
        private System.IAsyncResult OnBeginGetFilePositionInReports(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid fileId = ((System.Guid)(inValues[0]));
            string orderString = ((string)(inValues[1]));
            return this.BeginGetFilePositionInReports(fileId, orderString, callback, asyncState);
        }
        
        private object[] OnEndGetFilePositionInReports(System.IAsyncResult result) {
            int retVal = this.EndGetFilePositionInReports(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFilePositionInReportsCompleted(object state) {
            if ((this.GetFilePositionInReportsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetFilePositionInReportsCompleted(this, new GetFilePositionInReportsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFilePositionInReportsAsync(System.Guid fileId, string orderString) {
            this.GetFilePositionInReportsAsync(fileId, orderString, null);
        }
        
        public void GetFilePositionInReportsAsync(System.Guid fileId, string orderString, object userState) {
            if ((this.onBeginGetFilePositionInReportsDelegate == null)) {
                this.onBeginGetFilePositionInReportsDelegate = new BeginOperationDelegate(this.OnBeginGetFilePositionInReports);
            }
            if ((this.onEndGetFilePositionInReportsDelegate == null)) {
                this.onEndGetFilePositionInReportsDelegate = new EndOperationDelegate(this.OnEndGetFilePositionInReports);
            }
            if ((this.onGetFilePositionInReportsCompletedDelegate == null)) {
                this.onGetFilePositionInReportsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFilePositionInReportsCompleted);
            }
            base.InvokeAsync(this.onBeginGetFilePositionInReportsDelegate, new object[] {
                        fileId,
                        orderString}, this.onEndGetFilePositionInReportsDelegate, this.onGetFilePositionInReportsCompletedDelegate, userState);
        }
        
        public int GetFilePositionInReport(System.Guid reportId, System.Guid fileId, string orderString) {
            return base.Channel.GetFilePositionInReport(reportId, fileId, orderString);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFilePositionInReport(System.Guid reportId, System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFilePositionInReport(reportId, fileId, orderString, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndGetFilePositionInReport(System.IAsyncResult result) {
            return base.Channel.EndGetFilePositionInReport(result);
        }
        
        private System.IAsyncResult OnBeginGetFilePositionInReport(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid reportId = ((System.Guid)(inValues[0]));
            System.Guid fileId = ((System.Guid)(inValues[1]));
            string orderString = ((string)(inValues[2]));
            return this.BeginGetFilePositionInReport(reportId, fileId, orderString, callback, asyncState);
        }
        
        private object[] OnEndGetFilePositionInReport(System.IAsyncResult result) {
            int retVal = this.EndGetFilePositionInReport(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFilePositionInReportCompleted(object state) {
            if ((this.GetFilePositionInReportCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetFilePositionInReportCompleted(this, new GetFilePositionInReportCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFilePositionInReportAsync(System.Guid reportId, System.Guid fileId, string orderString) {
            this.GetFilePositionInReportAsync(reportId, fileId, orderString, null);
        }
        
        public void GetFilePositionInReportAsync(System.Guid reportId, System.Guid fileId, string orderString, object userState) {
            if ((this.onBeginGetFilePositionInReportDelegate == null)) {
                this.onBeginGetFilePositionInReportDelegate = new BeginOperationDelegate(this.OnBeginGetFilePositionInReport);
            }
            if ((this.onEndGetFilePositionInReportDelegate == null)) {
                this.onEndGetFilePositionInReportDelegate = new EndOperationDelegate(this.OnEndGetFilePositionInReport);
            }
            if ((this.onGetFilePositionInReportCompletedDelegate == null)) {
                this.onGetFilePositionInReportCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFilePositionInReportCompleted);
            }
            base.InvokeAsync(this.onBeginGetFilePositionInReportDelegate, new object[] {
                        reportId,
                        fileId,
                        orderString}, this.onEndGetFilePositionInReportDelegate, this.onGetFilePositionInReportCompletedDelegate, userState);
        }
        
        public int GetFilePositionInProtoCable(System.Guid protoCableId, System.Guid fileId, string orderString) {
            return base.Channel.GetFilePositionInProtoCable(protoCableId, fileId, orderString);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFilePositionInProtoCable(System.Guid protoCableId, System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFilePositionInProtoCable(protoCableId, fileId, orderString, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndGetFilePositionInProtoCable(System.IAsyncResult result) {
            return base.Channel.EndGetFilePositionInProtoCable(result);
        }
        
        private System.IAsyncResult OnBeginGetFilePositionInProtoCable(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid protoCableId = ((System.Guid)(inValues[0]));
            System.Guid fileId = ((System.Guid)(inValues[1]));
            string orderString = ((string)(inValues[2]));
            return this.BeginGetFilePositionInProtoCable(protoCableId, fileId, orderString, callback, asyncState);
        }
        
        private object[] OnEndGetFilePositionInProtoCable(System.IAsyncResult result) {
            int retVal = this.EndGetFilePositionInProtoCable(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFilePositionInProtoCableCompleted(object state) {
            if ((this.GetFilePositionInProtoCableCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetFilePositionInProtoCableCompleted(this, new GetFilePositionInProtoCableCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFilePositionInProtoCableAsync(System.Guid protoCableId, System.Guid fileId, string orderString) {
            this.GetFilePositionInProtoCableAsync(protoCableId, fileId, orderString, null);
        }
        
        public void GetFilePositionInProtoCableAsync(System.Guid protoCableId, System.Guid fileId, string orderString, object userState) {
            if ((this.onBeginGetFilePositionInProtoCableDelegate == null)) {
                this.onBeginGetFilePositionInProtoCableDelegate = new BeginOperationDelegate(this.OnBeginGetFilePositionInProtoCable);
            }
            if ((this.onEndGetFilePositionInProtoCableDelegate == null)) {
                this.onEndGetFilePositionInProtoCableDelegate = new EndOperationDelegate(this.OnEndGetFilePositionInProtoCable);
            }
            if ((this.onGetFilePositionInProtoCableCompletedDelegate == null)) {
                this.onGetFilePositionInProtoCableCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFilePositionInProtoCableCompleted);
            }
            base.InvokeAsync(this.onBeginGetFilePositionInProtoCableDelegate, new object[] {
                        protoCableId,
                        fileId,
                        orderString}, this.onEndGetFilePositionInProtoCableDelegate, this.onGetFilePositionInProtoCableCompletedDelegate, userState);
        }
        
        public int GetFilePositionInOtdr(string opticalModuleSerialNumber, string mainframeId, System.Guid fileId, string orderString) {
            return base.Channel.GetFilePositionInOtdr(opticalModuleSerialNumber, mainframeId, fileId, orderString);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFilePositionInOtdr(string opticalModuleSerialNumber, string mainframeId, System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFilePositionInOtdr(opticalModuleSerialNumber, mainframeId, fileId, orderString, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndGetFilePositionInOtdr(System.IAsyncResult result) {
            return base.Channel.EndGetFilePositionInOtdr(result);
        }
        
        private System.IAsyncResult OnBeginGetFilePositionInOtdr(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string opticalModuleSerialNumber = ((string)(inValues[0]));
            string mainframeId = ((string)(inValues[1]));
            System.Guid fileId = ((System.Guid)(inValues[2]));
            string orderString = ((string)(inValues[3]));
            return this.BeginGetFilePositionInOtdr(opticalModuleSerialNumber, mainframeId, fileId, orderString, callback, asyncState);
        }
        
        private object[] OnEndGetFilePositionInOtdr(System.IAsyncResult result) {
            int retVal = this.EndGetFilePositionInOtdr(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFilePositionInOtdrCompleted(object state) {
            if ((this.GetFilePositionInOtdrCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetFilePositionInOtdrCompleted(this, new GetFilePositionInOtdrCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFilePositionInOtdrAsync(string opticalModuleSerialNumber, string mainframeId, System.Guid fileId, string orderString) {
            this.GetFilePositionInOtdrAsync(opticalModuleSerialNumber, mainframeId, fileId, orderString, null);
        }
        
        public void GetFilePositionInOtdrAsync(string opticalModuleSerialNumber, string mainframeId, System.Guid fileId, string orderString, object userState) {
            if ((this.onBeginGetFilePositionInOtdrDelegate == null)) {
                this.onBeginGetFilePositionInOtdrDelegate = new BeginOperationDelegate(this.OnBeginGetFilePositionInOtdr);
            }
            if ((this.onEndGetFilePositionInOtdrDelegate == null)) {
                this.onEndGetFilePositionInOtdrDelegate = new EndOperationDelegate(this.OnEndGetFilePositionInOtdr);
            }
            if ((this.onGetFilePositionInOtdrCompletedDelegate == null)) {
                this.onGetFilePositionInOtdrCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFilePositionInOtdrCompleted);
            }
            base.InvokeAsync(this.onBeginGetFilePositionInOtdrDelegate, new object[] {
                        opticalModuleSerialNumber,
                        mainframeId,
                        fileId,
                        orderString}, this.onEndGetFilePositionInOtdrDelegate, this.onGetFilePositionInOtdrCompletedDelegate, userState);
        }
        
        public int GetFilePositionInRoute(System.Guid routeId, System.Guid fileId, string orderString) {
            return base.Channel.GetFilePositionInRoute(routeId, fileId, orderString);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFilePositionInRoute(System.Guid routeId, System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFilePositionInRoute(routeId, fileId, orderString, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndGetFilePositionInRoute(System.IAsyncResult result) {
            return base.Channel.EndGetFilePositionInRoute(result);
        }
        
        private System.IAsyncResult OnBeginGetFilePositionInRoute(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid routeId = ((System.Guid)(inValues[0]));
            System.Guid fileId = ((System.Guid)(inValues[1]));
            string orderString = ((string)(inValues[2]));
            return this.BeginGetFilePositionInRoute(routeId, fileId, orderString, callback, asyncState);
        }
        
        private object[] OnEndGetFilePositionInRoute(System.IAsyncResult result) {
            int retVal = this.EndGetFilePositionInRoute(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFilePositionInRouteCompleted(object state) {
            if ((this.GetFilePositionInRouteCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetFilePositionInRouteCompleted(this, new GetFilePositionInRouteCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFilePositionInRouteAsync(System.Guid routeId, System.Guid fileId, string orderString) {
            this.GetFilePositionInRouteAsync(routeId, fileId, orderString, null);
        }
        
        public void GetFilePositionInRouteAsync(System.Guid routeId, System.Guid fileId, string orderString, object userState) {
            if ((this.onBeginGetFilePositionInRouteDelegate == null)) {
                this.onBeginGetFilePositionInRouteDelegate = new BeginOperationDelegate(this.OnBeginGetFilePositionInRoute);
            }
            if ((this.onEndGetFilePositionInRouteDelegate == null)) {
                this.onEndGetFilePositionInRouteDelegate = new EndOperationDelegate(this.OnEndGetFilePositionInRoute);
            }
            if ((this.onGetFilePositionInRouteCompletedDelegate == null)) {
                this.onGetFilePositionInRouteCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFilePositionInRouteCompleted);
            }
            base.InvokeAsync(this.onBeginGetFilePositionInRouteDelegate, new object[] {
                        routeId,
                        fileId,
                        orderString}, this.onEndGetFilePositionInRouteDelegate, this.onGetFilePositionInRouteCompletedDelegate, userState);
        }
        
        public int GetFilePositionInRootRoute(System.Guid fileId, string orderString) {
            return base.Channel.GetFilePositionInRootRoute(fileId, orderString);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFilePositionInRootRoute(System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFilePositionInRootRoute(fileId, orderString, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndGetFilePositionInRootRoute(System.IAsyncResult result) {
            return base.Channel.EndGetFilePositionInRootRoute(result);
        }
        
        private System.IAsyncResult OnBeginGetFilePositionInRootRoute(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid fileId = ((System.Guid)(inValues[0]));
            string orderString = ((string)(inValues[1]));
            return this.BeginGetFilePositionInRootRoute(fileId, orderString, callback, asyncState);
        }
        
        private object[] OnEndGetFilePositionInRootRoute(System.IAsyncResult result) {
            int retVal = this.EndGetFilePositionInRootRoute(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFilePositionInRootRouteCompleted(object state) {
            if ((this.GetFilePositionInRootRouteCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetFilePositionInRootRouteCompleted(this, new GetFilePositionInRootRouteCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFilePositionInRootRouteAsync(System.Guid fileId, string orderString) {
            this.GetFilePositionInRootRouteAsync(fileId, orderString, null);
        }
        
        public void GetFilePositionInRootRouteAsync(System.Guid fileId, string orderString, object userState) {
            if ((this.onBeginGetFilePositionInRootRouteDelegate == null)) {
                this.onBeginGetFilePositionInRootRouteDelegate = new BeginOperationDelegate(this.OnBeginGetFilePositionInRootRoute);
            }
            if ((this.onEndGetFilePositionInRootRouteDelegate == null)) {
                this.onEndGetFilePositionInRootRouteDelegate = new EndOperationDelegate(this.OnEndGetFilePositionInRootRoute);
            }
            if ((this.onGetFilePositionInRootRouteCompletedDelegate == null)) {
                this.onGetFilePositionInRootRouteCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFilePositionInRootRouteCompleted);
            }
            base.InvokeAsync(this.onBeginGetFilePositionInRootRouteDelegate, new object[] {
                        fileId,
                        orderString}, this.onEndGetFilePositionInRootRouteDelegate, this.onGetFilePositionInRootRouteCompletedDelegate, userState);
        }
        
        public int GetFilePositionInCableInstances(System.Guid fileId, string orderString) {
            return base.Channel.GetFilePositionInCableInstances(fileId, orderString);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFilePositionInCableInstances(System.Guid fileId, string orderString, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFilePositionInCableInstances(fileId, orderString, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public int EndGetFilePositionInCableInstances(System.IAsyncResult result) {
            return base.Channel.EndGetFilePositionInCableInstances(result);
        }
        
        private System.IAsyncResult OnBeginGetFilePositionInCableInstances(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid fileId = ((System.Guid)(inValues[0]));
            string orderString = ((string)(inValues[1]));
            return this.BeginGetFilePositionInCableInstances(fileId, orderString, callback, asyncState);
        }
        
        private object[] OnEndGetFilePositionInCableInstances(System.IAsyncResult result) {
            int retVal = this.EndGetFilePositionInCableInstances(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFilePositionInCableInstancesCompleted(object state) {
            if ((this.GetFilePositionInCableInstancesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetFilePositionInCableInstancesCompleted(this, new GetFilePositionInCableInstancesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFilePositionInCableInstancesAsync(System.Guid fileId, string orderString) {
            this.GetFilePositionInCableInstancesAsync(fileId, orderString, null);
        }
        
        public void GetFilePositionInCableInstancesAsync(System.Guid fileId, string orderString, object userState) {
            if ((this.onBeginGetFilePositionInCableInstancesDelegate == null)) {
                this.onBeginGetFilePositionInCableInstancesDelegate = new BeginOperationDelegate(this.OnBeginGetFilePositionInCableInstances);
            }
            if ((this.onEndGetFilePositionInCableInstancesDelegate == null)) {
                this.onEndGetFilePositionInCableInstancesDelegate = new EndOperationDelegate(this.OnEndGetFilePositionInCableInstances);
            }
            if ((this.onGetFilePositionInCableInstancesCompletedDelegate == null)) {
                this.onGetFilePositionInCableInstancesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFilePositionInCableInstancesCompleted);
            }
            base.InvokeAsync(this.onBeginGetFilePositionInCableInstancesDelegate, new object[] {
                        fileId,
                        orderString}, this.onEndGetFilePositionInCableInstancesDelegate, this.onGetFilePositionInCableInstancesCompletedDelegate, userState);
        }
        
        public string GetAnalyzedChangeSet(System.Guid sorId, string changeSet, global::FiberizerShared.Abstract.AnalyzeSettings settings) {
            return base.Channel.GetAnalyzedChangeSet(sorId, changeSet, settings);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetAnalyzedChangeSet(System.Guid sorId, string changeSet, global::FiberizerShared.Abstract.AnalyzeSettings settings, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAnalyzedChangeSet(sorId, changeSet, settings, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetAnalyzedChangeSet(System.IAsyncResult result) {
            return base.Channel.EndGetAnalyzedChangeSet(result);
        }
        
        private System.IAsyncResult OnBeginGetAnalyzedChangeSet(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid sorId = ((System.Guid)(inValues[0]));
            string changeSet = ((string)(inValues[1]));
            global::FiberizerShared.Abstract.AnalyzeSettings settings = ((global::FiberizerShared.Abstract.AnalyzeSettings)(inValues[2]));
            return this.BeginGetAnalyzedChangeSet(sorId, changeSet, settings, callback, asyncState);
        }
        
        private object[] OnEndGetAnalyzedChangeSet(System.IAsyncResult result) {
            string retVal = this.EndGetAnalyzedChangeSet(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetAnalyzedChangeSetCompleted(object state) {
            if ((this.GetAnalyzedChangeSetCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetAnalyzedChangeSetCompleted(this, new GetAnalyzedChangeSetCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetAnalyzedChangeSetAsync(System.Guid sorId, string changeSet, global::FiberizerShared.Abstract.AnalyzeSettings settings) {
            this.GetAnalyzedChangeSetAsync(sorId, changeSet, settings, null);
        }
        
        public void GetAnalyzedChangeSetAsync(System.Guid sorId, string changeSet, global::FiberizerShared.Abstract.AnalyzeSettings settings, object userState) {
            if ((this.onBeginGetAnalyzedChangeSetDelegate == null)) {
                this.onBeginGetAnalyzedChangeSetDelegate = new BeginOperationDelegate(this.OnBeginGetAnalyzedChangeSet);
            }
            if ((this.onEndGetAnalyzedChangeSetDelegate == null)) {
                this.onEndGetAnalyzedChangeSetDelegate = new EndOperationDelegate(this.OnEndGetAnalyzedChangeSet);
            }
            if ((this.onGetAnalyzedChangeSetCompletedDelegate == null)) {
                this.onGetAnalyzedChangeSetCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetAnalyzedChangeSetCompleted);
            }
            base.InvokeAsync(this.onBeginGetAnalyzedChangeSetDelegate, new object[] {
                        sorId,
                        changeSet,
                        settings}, this.onEndGetAnalyzedChangeSetDelegate, this.onGetAnalyzedChangeSetCompletedDelegate, userState);
        }
        
        public byte[] GetAnalyzedFileBody(System.Guid sorId, global::FiberizerShared.Abstract.AnalyzeSettings settings) {
            return base.Channel.GetAnalyzedFileBody(sorId, settings);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetAnalyzedFileBody(System.Guid sorId, global::FiberizerShared.Abstract.AnalyzeSettings settings, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAnalyzedFileBody(sorId, settings, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndGetAnalyzedFileBody(System.IAsyncResult result) {
            return base.Channel.EndGetAnalyzedFileBody(result);
        }
        
        private System.IAsyncResult OnBeginGetAnalyzedFileBody(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid sorId = ((System.Guid)(inValues[0]));
            global::FiberizerShared.Abstract.AnalyzeSettings settings = ((global::FiberizerShared.Abstract.AnalyzeSettings)(inValues[1]));
            return this.BeginGetAnalyzedFileBody(sorId, settings, callback, asyncState);
        }
        
        private object[] OnEndGetAnalyzedFileBody(System.IAsyncResult result) {
            byte[] retVal = this.EndGetAnalyzedFileBody(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetAnalyzedFileBodyCompleted(object state) {
            if ((this.GetAnalyzedFileBodyCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetAnalyzedFileBodyCompleted(this, new GetAnalyzedFileBodyCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetAnalyzedFileBodyAsync(System.Guid sorId, global::FiberizerShared.Abstract.AnalyzeSettings settings) {
            this.GetAnalyzedFileBodyAsync(sorId, settings, null);
        }
        
        public void GetAnalyzedFileBodyAsync(System.Guid sorId, global::FiberizerShared.Abstract.AnalyzeSettings settings, object userState) {
            if ((this.onBeginGetAnalyzedFileBodyDelegate == null)) {
                this.onBeginGetAnalyzedFileBodyDelegate = new BeginOperationDelegate(this.OnBeginGetAnalyzedFileBody);
            }
            if ((this.onEndGetAnalyzedFileBodyDelegate == null)) {
                this.onEndGetAnalyzedFileBodyDelegate = new EndOperationDelegate(this.OnEndGetAnalyzedFileBody);
            }
            if ((this.onGetAnalyzedFileBodyCompletedDelegate == null)) {
                this.onGetAnalyzedFileBodyCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetAnalyzedFileBodyCompleted);
            }
            base.InvokeAsync(this.onBeginGetAnalyzedFileBodyDelegate, new object[] {
                        sorId,
                        settings}, this.onEndGetAnalyzedFileBodyDelegate, this.onGetAnalyzedFileBodyCompletedDelegate, userState);
        }
        
        public global::FiberizerShared.UploadFilesResult UploadFiles(System.Nullable<System.Guid> collectionId, System.Collections.Generic.List<FiberizerShared.UploadFileModel> files, bool fsSync) {
            return base.Channel.UploadFiles(collectionId, files, fsSync);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUploadFiles(System.Nullable<System.Guid> collectionId, System.Collections.Generic.List<FiberizerShared.UploadFileModel> files, bool fsSync, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUploadFiles(collectionId, files, fsSync, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public global::FiberizerShared.UploadFilesResult EndUploadFiles(System.IAsyncResult result) {
            return base.Channel.EndUploadFiles(result);
        }
        
        private System.IAsyncResult OnBeginUploadFiles(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Nullable<System.Guid> collectionId = ((System.Nullable<System.Guid>)(inValues[0]));
            System.Collections.Generic.List<FiberizerShared.UploadFileModel> files = ((System.Collections.Generic.List<FiberizerShared.UploadFileModel>)(inValues[1]));
            bool fsSync = ((bool)(inValues[2]));
            return this.BeginUploadFiles(collectionId, files, fsSync, callback, asyncState);
        }
        
        private object[] OnEndUploadFiles(System.IAsyncResult result) {
            global::FiberizerShared.UploadFilesResult retVal = this.EndUploadFiles(result);
            return new object[] {
                    retVal};
        }
        
        private void OnUploadFilesCompleted(object state) {
            if ((this.UploadFilesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UploadFilesCompleted(this, new UploadFilesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UploadFilesAsync(System.Nullable<System.Guid> collectionId, System.Collections.Generic.List<FiberizerShared.UploadFileModel> files, bool fsSync) {
            this.UploadFilesAsync(collectionId, files, fsSync, null);
        }
        
        public void UploadFilesAsync(System.Nullable<System.Guid> collectionId, System.Collections.Generic.List<FiberizerShared.UploadFileModel> files, bool fsSync, object userState) {
            if ((this.onBeginUploadFilesDelegate == null)) {
                this.onBeginUploadFilesDelegate = new BeginOperationDelegate(this.OnBeginUploadFiles);
            }
            if ((this.onEndUploadFilesDelegate == null)) {
                this.onEndUploadFilesDelegate = new EndOperationDelegate(this.OnEndUploadFiles);
            }
            if ((this.onUploadFilesCompletedDelegate == null)) {
                this.onUploadFilesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUploadFilesCompleted);
            }
            base.InvokeAsync(this.onBeginUploadFilesDelegate, new object[] {
                        collectionId,
                        files,
                        fsSync}, this.onEndUploadFilesDelegate, this.onUploadFilesCompletedDelegate, userState);
        }
        
        public global::FiberizerShared.UploadBidirFilesResult UploadBidirFiles(System.Nullable<System.Guid> collectionId, System.Collections.Generic.List<FiberizerShared.UploadBidirFileModel> bidirFiles) {
            return base.Channel.UploadBidirFiles(collectionId, bidirFiles);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUploadBidirFiles(System.Nullable<System.Guid> collectionId, System.Collections.Generic.List<FiberizerShared.UploadBidirFileModel> bidirFiles, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUploadBidirFiles(collectionId, bidirFiles, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public global::FiberizerShared.UploadBidirFilesResult EndUploadBidirFiles(System.IAsyncResult result) {
            return base.Channel.EndUploadBidirFiles(result);
        }
        
        private System.IAsyncResult OnBeginUploadBidirFiles(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Nullable<System.Guid> collectionId = ((System.Nullable<System.Guid>)(inValues[0]));
            System.Collections.Generic.List<FiberizerShared.UploadBidirFileModel> bidirFiles = ((System.Collections.Generic.List<FiberizerShared.UploadBidirFileModel>)(inValues[1]));
            return this.BeginUploadBidirFiles(collectionId, bidirFiles, callback, asyncState);
        }
        
        private object[] OnEndUploadBidirFiles(System.IAsyncResult result) {
            global::FiberizerShared.UploadBidirFilesResult retVal = this.EndUploadBidirFiles(result);
            return new object[] {
                    retVal};
        }
        
        private void OnUploadBidirFilesCompleted(object state) {
            if ((this.UploadBidirFilesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UploadBidirFilesCompleted(this, new UploadBidirFilesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UploadBidirFilesAsync(System.Nullable<System.Guid> collectionId, System.Collections.Generic.List<FiberizerShared.UploadBidirFileModel> bidirFiles) {
            this.UploadBidirFilesAsync(collectionId, bidirFiles, null);
        }
        
        public void UploadBidirFilesAsync(System.Nullable<System.Guid> collectionId, System.Collections.Generic.List<FiberizerShared.UploadBidirFileModel> bidirFiles, object userState) {
            if ((this.onBeginUploadBidirFilesDelegate == null)) {
                this.onBeginUploadBidirFilesDelegate = new BeginOperationDelegate(this.OnBeginUploadBidirFiles);
            }
            if ((this.onEndUploadBidirFilesDelegate == null)) {
                this.onEndUploadBidirFilesDelegate = new EndOperationDelegate(this.OnEndUploadBidirFiles);
            }
            if ((this.onUploadBidirFilesCompletedDelegate == null)) {
                this.onUploadBidirFilesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUploadBidirFilesCompleted);
            }
            base.InvokeAsync(this.onBeginUploadBidirFilesDelegate, new object[] {
                        collectionId,
                        bidirFiles}, this.onEndUploadBidirFilesDelegate, this.onUploadBidirFilesCompletedDelegate, userState);
        }
        
        public void UpdateFileBody(System.Guid fileId, byte[] body) {
            base.Channel.UpdateFileBody(fileId, body);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateFileBody(System.Guid fileId, byte[] body, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateFileBody(fileId, body, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndUpdateFileBody(System.IAsyncResult result) {
            base.Channel.EndUpdateFileBody(result);
        }
        
        private System.IAsyncResult OnBeginUpdateFileBody(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid fileId = ((System.Guid)(inValues[0]));
            byte[] body = ((byte[])(inValues[1]));
            return this.BeginUpdateFileBody(fileId, body, callback, asyncState);
        }
        
        private object[] OnEndUpdateFileBody(System.IAsyncResult result) {
            this.EndUpdateFileBody(result);
            return null;
        }
        
        private void OnUpdateFileBodyCompleted(object state) {
            if ((this.UpdateFileBodyCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateFileBodyCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateFileBodyAsync(System.Guid fileId, byte[] body) {
            this.UpdateFileBodyAsync(fileId, body, null);
        }
        
        public void UpdateFileBodyAsync(System.Guid fileId, byte[] body, object userState) {
            if ((this.onBeginUpdateFileBodyDelegate == null)) {
                this.onBeginUpdateFileBodyDelegate = new BeginOperationDelegate(this.OnBeginUpdateFileBody);
            }
            if ((this.onEndUpdateFileBodyDelegate == null)) {
                this.onEndUpdateFileBodyDelegate = new EndOperationDelegate(this.OnEndUpdateFileBody);
            }
            if ((this.onUpdateFileBodyCompletedDelegate == null)) {
                this.onUpdateFileBodyCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateFileBodyCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateFileBodyDelegate, new object[] {
                        fileId,
                        body}, this.onEndUpdateFileBodyDelegate, this.onUpdateFileBodyCompletedDelegate, userState);
        }
        
        public void UpdateFileUiParameters(System.Guid fileId, string uiParameters) {
            base.Channel.UpdateFileUiParameters(fileId, uiParameters);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateFileUiParameters(System.Guid fileId, string uiParameters, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateFileUiParameters(fileId, uiParameters, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndUpdateFileUiParameters(System.IAsyncResult result) {
            base.Channel.EndUpdateFileUiParameters(result);
        }
        
        private System.IAsyncResult OnBeginUpdateFileUiParameters(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid fileId = ((System.Guid)(inValues[0]));
            string uiParameters = ((string)(inValues[1]));
            return this.BeginUpdateFileUiParameters(fileId, uiParameters, callback, asyncState);
        }
        
        private object[] OnEndUpdateFileUiParameters(System.IAsyncResult result) {
            this.EndUpdateFileUiParameters(result);
            return null;
        }
        
        private void OnUpdateFileUiParametersCompleted(object state) {
            if ((this.UpdateFileUiParametersCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateFileUiParametersCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateFileUiParametersAsync(System.Guid fileId, string uiParameters) {
            this.UpdateFileUiParametersAsync(fileId, uiParameters, null);
        }
        
        public void UpdateFileUiParametersAsync(System.Guid fileId, string uiParameters, object userState) {
            if ((this.onBeginUpdateFileUiParametersDelegate == null)) {
                this.onBeginUpdateFileUiParametersDelegate = new BeginOperationDelegate(this.OnBeginUpdateFileUiParameters);
            }
            if ((this.onEndUpdateFileUiParametersDelegate == null)) {
                this.onEndUpdateFileUiParametersDelegate = new EndOperationDelegate(this.OnEndUpdateFileUiParameters);
            }
            if ((this.onUpdateFileUiParametersCompletedDelegate == null)) {
                this.onUpdateFileUiParametersCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateFileUiParametersCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateFileUiParametersDelegate, new object[] {
                        fileId,
                        uiParameters}, this.onEndUpdateFileUiParametersDelegate, this.onUpdateFileUiParametersCompletedDelegate, userState);
        }
        
        public System.Collections.Generic.List<FiberizerShared.FileName> GetSorFileNames(System.Guid collectionId) {
            return base.Channel.GetSorFileNames(collectionId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetSorFileNames(System.Guid collectionId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetSorFileNames(collectionId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.Collections.Generic.List<FiberizerShared.FileName> EndGetSorFileNames(System.IAsyncResult result) {
            return base.Channel.EndGetSorFileNames(result);
        }
        
        private System.IAsyncResult OnBeginGetSorFileNames(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid collectionId = ((System.Guid)(inValues[0]));
            return this.BeginGetSorFileNames(collectionId, callback, asyncState);
        }
        
        private object[] OnEndGetSorFileNames(System.IAsyncResult result) {
            System.Collections.Generic.List<FiberizerShared.FileName> retVal = this.EndGetSorFileNames(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetSorFileNamesCompleted(object state) {
            if ((this.GetSorFileNamesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetSorFileNamesCompleted(this, new GetSorFileNamesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetSorFileNamesAsync(System.Guid collectionId) {
            this.GetSorFileNamesAsync(collectionId, null);
        }
        
        public void GetSorFileNamesAsync(System.Guid collectionId, object userState) {
            if ((this.onBeginGetSorFileNamesDelegate == null)) {
                this.onBeginGetSorFileNamesDelegate = new BeginOperationDelegate(this.OnBeginGetSorFileNames);
            }
            if ((this.onEndGetSorFileNamesDelegate == null)) {
                this.onEndGetSorFileNamesDelegate = new EndOperationDelegate(this.OnEndGetSorFileNames);
            }
            if ((this.onGetSorFileNamesCompletedDelegate == null)) {
                this.onGetSorFileNamesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetSorFileNamesCompleted);
            }
            base.InvokeAsync(this.onBeginGetSorFileNamesDelegate, new object[] {
                        collectionId}, this.onEndGetSorFileNamesDelegate, this.onGetSorFileNamesCompletedDelegate, userState);
        }
        
        public System.Collections.Generic.List<FiberizerShared.FileFullName> GetFileNamesWithExtension(System.Nullable<System.Guid> collectionId, string extension) {
            return base.Channel.GetFileNamesWithExtension(collectionId, extension);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFileNamesWithExtension(System.Nullable<System.Guid> collectionId, string extension, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFileNamesWithExtension(collectionId, extension, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.Collections.Generic.List<FiberizerShared.FileFullName> EndGetFileNamesWithExtension(System.IAsyncResult result) {
            return base.Channel.EndGetFileNamesWithExtension(result);
        }
        
        private System.IAsyncResult OnBeginGetFileNamesWithExtension(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Nullable<System.Guid> collectionId = ((System.Nullable<System.Guid>)(inValues[0]));
            string extension = ((string)(inValues[1]));
            return this.BeginGetFileNamesWithExtension(collectionId, extension, callback, asyncState);
        }
        
        private object[] OnEndGetFileNamesWithExtension(System.IAsyncResult result) {
            System.Collections.Generic.List<FiberizerShared.FileFullName> retVal = this.EndGetFileNamesWithExtension(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFileNamesWithExtensionCompleted(object state) {
            if ((this.GetFileNamesWithExtensionCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetFileNamesWithExtensionCompleted(this, new GetFileNamesWithExtensionCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFileNamesWithExtensionAsync(System.Nullable<System.Guid> collectionId, string extension) {
            this.GetFileNamesWithExtensionAsync(collectionId, extension, null);
        }
        
        public void GetFileNamesWithExtensionAsync(System.Nullable<System.Guid> collectionId, string extension, object userState) {
            if ((this.onBeginGetFileNamesWithExtensionDelegate == null)) {
                this.onBeginGetFileNamesWithExtensionDelegate = new BeginOperationDelegate(this.OnBeginGetFileNamesWithExtension);
            }
            if ((this.onEndGetFileNamesWithExtensionDelegate == null)) {
                this.onEndGetFileNamesWithExtensionDelegate = new EndOperationDelegate(this.OnEndGetFileNamesWithExtension);
            }
            if ((this.onGetFileNamesWithExtensionCompletedDelegate == null)) {
                this.onGetFileNamesWithExtensionCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFileNamesWithExtensionCompleted);
            }
            base.InvokeAsync(this.onBeginGetFileNamesWithExtensionDelegate, new object[] {
                        collectionId,
                        extension}, this.onEndGetFileNamesWithExtensionDelegate, this.onGetFileNamesWithExtensionCompletedDelegate, userState);
        }
        
        public void MoveFiles(System.Collections.Generic.List<System.Guid> fileIds, System.Nullable<System.Guid> collectionId) {
            base.Channel.MoveFiles(fileIds, collectionId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginMoveFiles(System.Collections.Generic.List<System.Guid> fileIds, System.Nullable<System.Guid> collectionId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginMoveFiles(fileIds, collectionId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndMoveFiles(System.IAsyncResult result) {
            base.Channel.EndMoveFiles(result);
        }
        
        private System.IAsyncResult OnBeginMoveFiles(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Collections.Generic.List<System.Guid> fileIds = ((System.Collections.Generic.List<System.Guid>)(inValues[0]));
            System.Nullable<System.Guid> collectionId = ((System.Nullable<System.Guid>)(inValues[1]));
            return this.BeginMoveFiles(fileIds, collectionId, callback, asyncState);
        }
        
        private object[] OnEndMoveFiles(System.IAsyncResult result) {
            this.EndMoveFiles(result);
            return null;
        }
        
        private void OnMoveFilesCompleted(object state) {
            if ((this.MoveFilesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.MoveFilesCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void MoveFilesAsync(System.Collections.Generic.List<System.Guid> fileIds, System.Nullable<System.Guid> collectionId) {
            this.MoveFilesAsync(fileIds, collectionId, null);
        }
        
        public void MoveFilesAsync(System.Collections.Generic.List<System.Guid> fileIds, System.Nullable<System.Guid> collectionId, object userState) {
            if ((this.onBeginMoveFilesDelegate == null)) {
                this.onBeginMoveFilesDelegate = new BeginOperationDelegate(this.OnBeginMoveFiles);
            }
            if ((this.onEndMoveFilesDelegate == null)) {
                this.onEndMoveFilesDelegate = new EndOperationDelegate(this.OnEndMoveFiles);
            }
            if ((this.onMoveFilesCompletedDelegate == null)) {
                this.onMoveFilesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnMoveFilesCompleted);
            }
            base.InvokeAsync(this.onBeginMoveFilesDelegate, new object[] {
                        fileIds,
                        collectionId}, this.onEndMoveFilesDelegate, this.onMoveFilesCompletedDelegate, userState);
        }
        
        public void AnalyzeFiles(System.Collections.Generic.List<System.Guid> shouldBeSorFileIds, global::FiberizerShared.Abstract.AnalyzeSettings settings) {
            base.Channel.AnalyzeFiles(shouldBeSorFileIds, settings);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAnalyzeFiles(System.Collections.Generic.List<System.Guid> shouldBeSorFileIds, global::FiberizerShared.Abstract.AnalyzeSettings settings, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAnalyzeFiles(shouldBeSorFileIds, settings, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndAnalyzeFiles(System.IAsyncResult result) {
            base.Channel.EndAnalyzeFiles(result);
        }
        
        private System.IAsyncResult OnBeginAnalyzeFiles(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Collections.Generic.List<System.Guid> shouldBeSorFileIds = ((System.Collections.Generic.List<System.Guid>)(inValues[0]));
            global::FiberizerShared.Abstract.AnalyzeSettings settings = ((global::FiberizerShared.Abstract.AnalyzeSettings)(inValues[1]));
            return this.BeginAnalyzeFiles(shouldBeSorFileIds, settings, callback, asyncState);
        }
        
        private object[] OnEndAnalyzeFiles(System.IAsyncResult result) {
            this.EndAnalyzeFiles(result);
            return null;
        }
        
        private void OnAnalyzeFilesCompleted(object state) {
            if ((this.AnalyzeFilesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.AnalyzeFilesCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void AnalyzeFilesAsync(System.Collections.Generic.List<System.Guid> shouldBeSorFileIds, global::FiberizerShared.Abstract.AnalyzeSettings settings) {
            this.AnalyzeFilesAsync(shouldBeSorFileIds, settings, null);
        }
        
        public void AnalyzeFilesAsync(System.Collections.Generic.List<System.Guid> shouldBeSorFileIds, global::FiberizerShared.Abstract.AnalyzeSettings settings, object userState) {
            if ((this.onBeginAnalyzeFilesDelegate == null)) {
                this.onBeginAnalyzeFilesDelegate = new BeginOperationDelegate(this.OnBeginAnalyzeFiles);
            }
            if ((this.onEndAnalyzeFilesDelegate == null)) {
                this.onEndAnalyzeFilesDelegate = new EndOperationDelegate(this.OnEndAnalyzeFiles);
            }
            if ((this.onAnalyzeFilesCompletedDelegate == null)) {
                this.onAnalyzeFilesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAnalyzeFilesCompleted);
            }
            base.InvokeAsync(this.onBeginAnalyzeFilesDelegate, new object[] {
                        shouldBeSorFileIds,
                        settings}, this.onEndAnalyzeFilesDelegate, this.onAnalyzeFilesCompletedDelegate, userState);
        }
        
        public void TemplateFiles(System.Guid templateId, System.Collections.Generic.List<System.Guid> toDirectIds, System.Collections.Generic.List<System.Guid> toInvertIds, global::FiberizerShared.OtherEndInfo otherEndInfo, global::FiberizerShared.PonInfo ponInfo) {
            base.Channel.TemplateFiles(templateId, toDirectIds, toInvertIds, otherEndInfo, ponInfo);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginTemplateFiles(System.Guid templateId, System.Collections.Generic.List<System.Guid> toDirectIds, System.Collections.Generic.List<System.Guid> toInvertIds, global::FiberizerShared.OtherEndInfo otherEndInfo, global::FiberizerShared.PonInfo ponInfo, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginTemplateFiles(templateId, toDirectIds, toInvertIds, otherEndInfo, ponInfo, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndTemplateFiles(System.IAsyncResult result) {
            base.Channel.EndTemplateFiles(result);
        }
        
        private System.IAsyncResult OnBeginTemplateFiles(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid templateId = ((System.Guid)(inValues[0]));
            System.Collections.Generic.List<System.Guid> toDirectIds = ((System.Collections.Generic.List<System.Guid>)(inValues[1]));
            System.Collections.Generic.List<System.Guid> toInvertIds = ((System.Collections.Generic.List<System.Guid>)(inValues[2]));
            global::FiberizerShared.OtherEndInfo otherEndInfo = ((global::FiberizerShared.OtherEndInfo)(inValues[3]));
            global::FiberizerShared.PonInfo ponInfo = ((global::FiberizerShared.PonInfo)(inValues[4]));
            return this.BeginTemplateFiles(templateId, toDirectIds, toInvertIds, otherEndInfo, ponInfo, callback, asyncState);
        }
        
        private object[] OnEndTemplateFiles(System.IAsyncResult result) {
            this.EndTemplateFiles(result);
            return null;
        }
        
        private void OnTemplateFilesCompleted(object state) {
            if ((this.TemplateFilesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.TemplateFilesCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void TemplateFilesAsync(System.Guid templateId, System.Collections.Generic.List<System.Guid> toDirectIds, System.Collections.Generic.List<System.Guid> toInvertIds, global::FiberizerShared.OtherEndInfo otherEndInfo, global::FiberizerShared.PonInfo ponInfo) {
            this.TemplateFilesAsync(templateId, toDirectIds, toInvertIds, otherEndInfo, ponInfo, null);
        }
        
        public void TemplateFilesAsync(System.Guid templateId, System.Collections.Generic.List<System.Guid> toDirectIds, System.Collections.Generic.List<System.Guid> toInvertIds, global::FiberizerShared.OtherEndInfo otherEndInfo, global::FiberizerShared.PonInfo ponInfo, object userState) {
            if ((this.onBeginTemplateFilesDelegate == null)) {
                this.onBeginTemplateFilesDelegate = new BeginOperationDelegate(this.OnBeginTemplateFiles);
            }
            if ((this.onEndTemplateFilesDelegate == null)) {
                this.onEndTemplateFilesDelegate = new EndOperationDelegate(this.OnEndTemplateFiles);
            }
            if ((this.onTemplateFilesCompletedDelegate == null)) {
                this.onTemplateFilesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnTemplateFilesCompleted);
            }
            base.InvokeAsync(this.onBeginTemplateFilesDelegate, new object[] {
                        templateId,
                        toDirectIds,
                        toInvertIds,
                        otherEndInfo,
                        ponInfo}, this.onEndTemplateFilesDelegate, this.onTemplateFilesCompletedDelegate, userState);
        }
        
        public bool IsNewCableInstanceFileName(string name) {
            return base.Channel.IsNewCableInstanceFileName(name);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginIsNewCableInstanceFileName(string name, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginIsNewCableInstanceFileName(name, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndIsNewCableInstanceFileName(System.IAsyncResult result) {
            return base.Channel.EndIsNewCableInstanceFileName(result);
        }
        
        private System.IAsyncResult OnBeginIsNewCableInstanceFileName(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string name = ((string)(inValues[0]));
            return this.BeginIsNewCableInstanceFileName(name, callback, asyncState);
        }
        
        private object[] OnEndIsNewCableInstanceFileName(System.IAsyncResult result) {
            bool retVal = this.EndIsNewCableInstanceFileName(result);
            return new object[] {
                    retVal};
        }
        
        private void OnIsNewCableInstanceFileNameCompleted(object state) {
            if ((this.IsNewCableInstanceFileNameCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.IsNewCableInstanceFileNameCompleted(this, new IsNewCableInstanceFileNameCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void IsNewCableInstanceFileNameAsync(string name) {
            this.IsNewCableInstanceFileNameAsync(name, null);
        }
        
        public void IsNewCableInstanceFileNameAsync(string name, object userState) {
            if ((this.onBeginIsNewCableInstanceFileNameDelegate == null)) {
                this.onBeginIsNewCableInstanceFileNameDelegate = new BeginOperationDelegate(this.OnBeginIsNewCableInstanceFileName);
            }
            if ((this.onEndIsNewCableInstanceFileNameDelegate == null)) {
                this.onEndIsNewCableInstanceFileNameDelegate = new EndOperationDelegate(this.OnEndIsNewCableInstanceFileName);
            }
            if ((this.onIsNewCableInstanceFileNameCompletedDelegate == null)) {
                this.onIsNewCableInstanceFileNameCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnIsNewCableInstanceFileNameCompleted);
            }
            base.InvokeAsync(this.onBeginIsNewCableInstanceFileNameDelegate, new object[] {
                        name}, this.onEndIsNewCableInstanceFileNameDelegate, this.onIsNewCableInstanceFileNameCompletedDelegate, userState);
        }
        
        public byte[] GetReportTemplateTagBodyAsync(System.Guid tagId) {
            return base.Channel.GetReportTemplateTagBodyAsync(tagId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetReportTemplateTagBodyAsync(System.Guid tagId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetReportTemplateTagBodyAsync(tagId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndGetReportTemplateTagBodyAsync(System.IAsyncResult result) {
            return base.Channel.EndGetReportTemplateTagBodyAsync(result);
        }
        
        private System.IAsyncResult OnBeginGetReportTemplateTagBodyAsync(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid tagId = ((System.Guid)(inValues[0]));
            return this.BeginGetReportTemplateTagBodyAsync(tagId, callback, asyncState);
        }
        
        private object[] OnEndGetReportTemplateTagBodyAsync(System.IAsyncResult result) {
            byte[] retVal = this.EndGetReportTemplateTagBodyAsync(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetReportTemplateTagBodyAsyncCompleted(object state) {
            if ((this.GetReportTemplateTagBodyAsyncCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetReportTemplateTagBodyAsyncCompleted(this, new GetReportTemplateTagBodyAsyncCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetReportTemplateTagBodyAsyncAsync(System.Guid tagId) {
            this.GetReportTemplateTagBodyAsyncAsync(tagId, null);
        }
        
        public void GetReportTemplateTagBodyAsyncAsync(System.Guid tagId, object userState) {
            if ((this.onBeginGetReportTemplateTagBodyAsyncDelegate == null)) {
                this.onBeginGetReportTemplateTagBodyAsyncDelegate = new BeginOperationDelegate(this.OnBeginGetReportTemplateTagBodyAsync);
            }
            if ((this.onEndGetReportTemplateTagBodyAsyncDelegate == null)) {
                this.onEndGetReportTemplateTagBodyAsyncDelegate = new EndOperationDelegate(this.OnEndGetReportTemplateTagBodyAsync);
            }
            if ((this.onGetReportTemplateTagBodyAsyncCompletedDelegate == null)) {
                this.onGetReportTemplateTagBodyAsyncCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetReportTemplateTagBodyAsyncCompleted);
            }
            base.InvokeAsync(this.onBeginGetReportTemplateTagBodyAsyncDelegate, new object[] {
                        tagId}, this.onEndGetReportTemplateTagBodyAsyncDelegate, this.onGetReportTemplateTagBodyAsyncCompletedDelegate, userState);
        }
        
        public void UpdateReportBody(System.Guid reportId, byte[] body) {
            base.Channel.UpdateReportBody(reportId, body);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateReportBody(System.Guid reportId, byte[] body, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateReportBody(reportId, body, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndUpdateReportBody(System.IAsyncResult result) {
            base.Channel.EndUpdateReportBody(result);
        }
        
        private System.IAsyncResult OnBeginUpdateReportBody(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid reportId = ((System.Guid)(inValues[0]));
            byte[] body = ((byte[])(inValues[1]));
            return this.BeginUpdateReportBody(reportId, body, callback, asyncState);
        }
        
        private object[] OnEndUpdateReportBody(System.IAsyncResult result) {
            this.EndUpdateReportBody(result);
            return null;
        }
        
        private void OnUpdateReportBodyCompleted(object state) {
            if ((this.UpdateReportBodyCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateReportBodyCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateReportBodyAsync(System.Guid reportId, byte[] body) {
            this.UpdateReportBodyAsync(reportId, body, null);
        }
        
        public void UpdateReportBodyAsync(System.Guid reportId, byte[] body, object userState) {
            if ((this.onBeginUpdateReportBodyDelegate == null)) {
                this.onBeginUpdateReportBodyDelegate = new BeginOperationDelegate(this.OnBeginUpdateReportBody);
            }
            if ((this.onEndUpdateReportBodyDelegate == null)) {
                this.onEndUpdateReportBodyDelegate = new EndOperationDelegate(this.OnEndUpdateReportBody);
            }
            if ((this.onUpdateReportBodyCompletedDelegate == null)) {
                this.onUpdateReportBodyCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateReportBodyCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateReportBodyDelegate, new object[] {
                        reportId,
                        body}, this.onEndUpdateReportBodyDelegate, this.onUpdateReportBodyCompletedDelegate, userState);
        }
        
        public System.Collections.Generic.List<SchemeEditorShared.V2.Connector> GetStandardComponents() {
            return base.Channel.GetStandardComponents();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetStandardComponents(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetStandardComponents(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.Collections.Generic.List<SchemeEditorShared.V2.Connector> EndGetStandardComponents(System.IAsyncResult result) {
            return base.Channel.EndGetStandardComponents(result);
        }
        
        private System.IAsyncResult OnBeginGetStandardComponents(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetStandardComponents(callback, asyncState);
        }
        
        private object[] OnEndGetStandardComponents(System.IAsyncResult result) {
            System.Collections.Generic.List<SchemeEditorShared.V2.Connector> retVal = this.EndGetStandardComponents(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetStandardComponentsCompleted(object state) {
            if ((this.GetStandardComponentsCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetStandardComponentsCompleted(this, new GetStandardComponentsCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetStandardComponentsAsync() {
            this.GetStandardComponentsAsync(null);
        }
        
        public void GetStandardComponentsAsync(object userState) {
            if ((this.onBeginGetStandardComponentsDelegate == null)) {
                this.onBeginGetStandardComponentsDelegate = new BeginOperationDelegate(this.OnBeginGetStandardComponents);
            }
            if ((this.onEndGetStandardComponentsDelegate == null)) {
                this.onEndGetStandardComponentsDelegate = new EndOperationDelegate(this.OnEndGetStandardComponents);
            }
            if ((this.onGetStandardComponentsCompletedDelegate == null)) {
                this.onGetStandardComponentsCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetStandardComponentsCompleted);
            }
            base.InvokeAsync(this.onBeginGetStandardComponentsDelegate, null, this.onEndGetStandardComponentsDelegate, this.onGetStandardComponentsCompletedDelegate, userState);
        }
        
        public Infrastructure GetInfrastructure() {
            return base.Channel.GetInfrastructure();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetInfrastructure(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetInfrastructure(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public Infrastructure EndGetInfrastructure(System.IAsyncResult result) {
            return base.Channel.EndGetInfrastructure(result);
        }
        
        private System.IAsyncResult OnBeginGetInfrastructure(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetInfrastructure(callback, asyncState);
        }
        
        private object[] OnEndGetInfrastructure(System.IAsyncResult result) {
            Infrastructure retVal = this.EndGetInfrastructure(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetInfrastructureCompleted(object state) {
            if ((this.GetInfrastructureCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetInfrastructureCompleted(this, new GetInfrastructureCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetInfrastructureAsync() {
            this.GetInfrastructureAsync(null);
        }
        
        public void GetInfrastructureAsync(object userState) {
            if ((this.onBeginGetInfrastructureDelegate == null)) {
                this.onBeginGetInfrastructureDelegate = new BeginOperationDelegate(this.OnBeginGetInfrastructure);
            }
            if ((this.onEndGetInfrastructureDelegate == null)) {
                this.onEndGetInfrastructureDelegate = new EndOperationDelegate(this.OnEndGetInfrastructure);
            }
            if ((this.onGetInfrastructureCompletedDelegate == null)) {
                this.onGetInfrastructureCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetInfrastructureCompleted);
            }
            base.InvokeAsync(this.onBeginGetInfrastructureDelegate, null, this.onEndGetInfrastructureDelegate, this.onGetInfrastructureCompletedDelegate, userState);
        }
        
        public System.Collections.Generic.List<string> GetWavelengthsFromOltsFiles(System.Collections.Generic.List<System.Guid> fileIds) {
            return base.Channel.GetWavelengthsFromOltsFiles(fileIds);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetWavelengthsFromOltsFiles(System.Collections.Generic.List<System.Guid> fileIds, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetWavelengthsFromOltsFiles(fileIds, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.Collections.Generic.List<string> EndGetWavelengthsFromOltsFiles(System.IAsyncResult result) {
            return base.Channel.EndGetWavelengthsFromOltsFiles(result);
        }
        
        private System.IAsyncResult OnBeginGetWavelengthsFromOltsFiles(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Collections.Generic.List<System.Guid> fileIds = ((System.Collections.Generic.List<System.Guid>)(inValues[0]));
            return this.BeginGetWavelengthsFromOltsFiles(fileIds, callback, asyncState);
        }
        
        private object[] OnEndGetWavelengthsFromOltsFiles(System.IAsyncResult result) {
            System.Collections.Generic.List<string> retVal = this.EndGetWavelengthsFromOltsFiles(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetWavelengthsFromOltsFilesCompleted(object state) {
            if ((this.GetWavelengthsFromOltsFilesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetWavelengthsFromOltsFilesCompleted(this, new GetWavelengthsFromOltsFilesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetWavelengthsFromOltsFilesAsync(System.Collections.Generic.List<System.Guid> fileIds) {
            this.GetWavelengthsFromOltsFilesAsync(fileIds, null);
        }
        
        public void GetWavelengthsFromOltsFilesAsync(System.Collections.Generic.List<System.Guid> fileIds, object userState) {
            if ((this.onBeginGetWavelengthsFromOltsFilesDelegate == null)) {
                this.onBeginGetWavelengthsFromOltsFilesDelegate = new BeginOperationDelegate(this.OnBeginGetWavelengthsFromOltsFiles);
            }
            if ((this.onEndGetWavelengthsFromOltsFilesDelegate == null)) {
                this.onEndGetWavelengthsFromOltsFilesDelegate = new EndOperationDelegate(this.OnEndGetWavelengthsFromOltsFiles);
            }
            if ((this.onGetWavelengthsFromOltsFilesCompletedDelegate == null)) {
                this.onGetWavelengthsFromOltsFilesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetWavelengthsFromOltsFilesCompleted);
            }
            base.InvokeAsync(this.onBeginGetWavelengthsFromOltsFilesDelegate, new object[] {
                        fileIds}, this.onEndGetWavelengthsFromOltsFilesDelegate, this.onGetWavelengthsFromOltsFilesCompletedDelegate, userState);
        }
        
        public string GetUserFistNameAndLastName(string userName) {
            return base.Channel.GetUserFistNameAndLastName(userName);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetUserFistNameAndLastName(string userName, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetUserFistNameAndLastName(userName, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetUserFistNameAndLastName(System.IAsyncResult result) {
            return base.Channel.EndGetUserFistNameAndLastName(result);
        }
        
        private System.IAsyncResult OnBeginGetUserFistNameAndLastName(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string userName = ((string)(inValues[0]));
            return this.BeginGetUserFistNameAndLastName(userName, callback, asyncState);
        }
        
        private object[] OnEndGetUserFistNameAndLastName(System.IAsyncResult result) {
            string retVal = this.EndGetUserFistNameAndLastName(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetUserFistNameAndLastNameCompleted(object state) {
            if ((this.GetUserFistNameAndLastNameCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetUserFistNameAndLastNameCompleted(this, new GetUserFistNameAndLastNameCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetUserFistNameAndLastNameAsync(string userName) {
            this.GetUserFistNameAndLastNameAsync(userName, null);
        }
        
        public void GetUserFistNameAndLastNameAsync(string userName, object userState) {
            if ((this.onBeginGetUserFistNameAndLastNameDelegate == null)) {
                this.onBeginGetUserFistNameAndLastNameDelegate = new BeginOperationDelegate(this.OnBeginGetUserFistNameAndLastName);
            }
            if ((this.onEndGetUserFistNameAndLastNameDelegate == null)) {
                this.onEndGetUserFistNameAndLastNameDelegate = new EndOperationDelegate(this.OnEndGetUserFistNameAndLastName);
            }
            if ((this.onGetUserFistNameAndLastNameCompletedDelegate == null)) {
                this.onGetUserFistNameAndLastNameCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetUserFistNameAndLastNameCompleted);
            }
            base.InvokeAsync(this.onBeginGetUserFistNameAndLastNameDelegate, new object[] {
                        userName}, this.onEndGetUserFistNameAndLastNameDelegate, this.onGetUserFistNameAndLastNameCompletedDelegate, userState);
        }
        
        public System.Collections.Generic.List<Filter> GetFilters() {
            return base.Channel.GetFilters();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFilters(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFilters(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.Collections.Generic.List<Filter> EndGetFilters(System.IAsyncResult result) {
            return base.Channel.EndGetFilters(result);
        }
        
        private System.IAsyncResult OnBeginGetFilters(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginGetFilters(callback, asyncState);
        }
        
        private object[] OnEndGetFilters(System.IAsyncResult result) {
            System.Collections.Generic.List<Filter> retVal = this.EndGetFilters(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFiltersCompleted(object state) {
            if ((this.GetFiltersCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.GetFiltersCompleted(this, new GetFiltersCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFiltersAsync() {
            this.GetFiltersAsync(null);
        }
        
        public void GetFiltersAsync(object userState) {
            if ((this.onBeginGetFiltersDelegate == null)) {
                this.onBeginGetFiltersDelegate = new BeginOperationDelegate(this.OnBeginGetFilters);
            }
            if ((this.onEndGetFiltersDelegate == null)) {
                this.onEndGetFiltersDelegate = new EndOperationDelegate(this.OnEndGetFilters);
            }
            if ((this.onGetFiltersCompletedDelegate == null)) {
                this.onGetFiltersCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFiltersCompleted);
            }
            base.InvokeAsync(this.onBeginGetFiltersDelegate, null, this.onEndGetFiltersDelegate, this.onGetFiltersCompletedDelegate, userState);
        }
        
        public System.Guid AddFilter(string name, global::FiberizerShared.Filter.FilterParameters parameters) {
            return base.Channel.AddFilter(name, parameters);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAddFilter(string name, global::FiberizerShared.Filter.FilterParameters parameters, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAddFilter(name, parameters, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.Guid EndAddFilter(System.IAsyncResult result) {
            return base.Channel.EndAddFilter(result);
        }
        
        private System.IAsyncResult OnBeginAddFilter(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string name = ((string)(inValues[0]));
            global::FiberizerShared.Filter.FilterParameters parameters = ((global::FiberizerShared.Filter.FilterParameters)(inValues[1]));
            return this.BeginAddFilter(name, parameters, callback, asyncState);
        }
        
        private object[] OnEndAddFilter(System.IAsyncResult result) {
            System.Guid retVal = this.EndAddFilter(result);
            return new object[] {
                    retVal};
        }
        
        private void OnAddFilterCompleted(object state) {
            if ((this.AddFilterCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.AddFilterCompleted(this, new AddFilterCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void AddFilterAsync(string name, global::FiberizerShared.Filter.FilterParameters parameters) {
            this.AddFilterAsync(name, parameters, null);
        }
        
        public void AddFilterAsync(string name, global::FiberizerShared.Filter.FilterParameters parameters, object userState) {
            if ((this.onBeginAddFilterDelegate == null)) {
                this.onBeginAddFilterDelegate = new BeginOperationDelegate(this.OnBeginAddFilter);
            }
            if ((this.onEndAddFilterDelegate == null)) {
                this.onEndAddFilterDelegate = new EndOperationDelegate(this.OnEndAddFilter);
            }
            if ((this.onAddFilterCompletedDelegate == null)) {
                this.onAddFilterCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAddFilterCompleted);
            }
            base.InvokeAsync(this.onBeginAddFilterDelegate, new object[] {
                        name,
                        parameters}, this.onEndAddFilterDelegate, this.onAddFilterCompletedDelegate, userState);
        }
        
        public void RemoveFilter(System.Guid filterId) {
            base.Channel.RemoveFilter(filterId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRemoveFilter(System.Guid filterId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRemoveFilter(filterId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndRemoveFilter(System.IAsyncResult result) {
            base.Channel.EndRemoveFilter(result);
        }
        
        private System.IAsyncResult OnBeginRemoveFilter(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid filterId = ((System.Guid)(inValues[0]));
            return this.BeginRemoveFilter(filterId, callback, asyncState);
        }
        
        private object[] OnEndRemoveFilter(System.IAsyncResult result) {
            this.EndRemoveFilter(result);
            return null;
        }
        
        private void OnRemoveFilterCompleted(object state) {
            if ((this.RemoveFilterCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RemoveFilterCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RemoveFilterAsync(System.Guid filterId) {
            this.RemoveFilterAsync(filterId, null);
        }
        
        public void RemoveFilterAsync(System.Guid filterId, object userState) {
            if ((this.onBeginRemoveFilterDelegate == null)) {
                this.onBeginRemoveFilterDelegate = new BeginOperationDelegate(this.OnBeginRemoveFilter);
            }
            if ((this.onEndRemoveFilterDelegate == null)) {
                this.onEndRemoveFilterDelegate = new EndOperationDelegate(this.OnEndRemoveFilter);
            }
            if ((this.onRemoveFilterCompletedDelegate == null)) {
                this.onRemoveFilterCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRemoveFilterCompleted);
            }
            base.InvokeAsync(this.onBeginRemoveFilterDelegate, new object[] {
                        filterId}, this.onEndRemoveFilterDelegate, this.onRemoveFilterCompletedDelegate, userState);
        }
        
        public void UpdateFilter(System.Guid filterId, global::FiberizerShared.Filter.FilterParameters parameters) {
            base.Channel.UpdateFilter(filterId, parameters);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateFilter(System.Guid filterId, global::FiberizerShared.Filter.FilterParameters parameters, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateFilter(filterId, parameters, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndUpdateFilter(System.IAsyncResult result) {
            base.Channel.EndUpdateFilter(result);
        }
        
        private System.IAsyncResult OnBeginUpdateFilter(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid filterId = ((System.Guid)(inValues[0]));
            global::FiberizerShared.Filter.FilterParameters parameters = ((global::FiberizerShared.Filter.FilterParameters)(inValues[1]));
            return this.BeginUpdateFilter(filterId, parameters, callback, asyncState);
        }
        
        private object[] OnEndUpdateFilter(System.IAsyncResult result) {
            this.EndUpdateFilter(result);
            return null;
        }
        
        private void OnUpdateFilterCompleted(object state) {
            if ((this.UpdateFilterCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateFilterCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateFilterAsync(System.Guid filterId, global::FiberizerShared.Filter.FilterParameters parameters) {
            this.UpdateFilterAsync(filterId, parameters, null);
        }
        
        public void UpdateFilterAsync(System.Guid filterId, global::FiberizerShared.Filter.FilterParameters parameters, object userState) {
            if ((this.onBeginUpdateFilterDelegate == null)) {
                this.onBeginUpdateFilterDelegate = new BeginOperationDelegate(this.OnBeginUpdateFilter);
            }
            if ((this.onEndUpdateFilterDelegate == null)) {
                this.onEndUpdateFilterDelegate = new EndOperationDelegate(this.OnEndUpdateFilter);
            }
            if ((this.onUpdateFilterCompletedDelegate == null)) {
                this.onUpdateFilterCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateFilterCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateFilterDelegate, new object[] {
                        filterId,
                        parameters}, this.onEndUpdateFilterDelegate, this.onUpdateFilterCompletedDelegate, userState);
        }
        
        public void RenameFilter(System.Guid filterId, string name) {
            base.Channel.RenameFilter(filterId, name);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRenameFilter(System.Guid filterId, string name, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRenameFilter(filterId, name, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndRenameFilter(System.IAsyncResult result) {
            base.Channel.EndRenameFilter(result);
        }
        
        private System.IAsyncResult OnBeginRenameFilter(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid filterId = ((System.Guid)(inValues[0]));
            string name = ((string)(inValues[1]));
            return this.BeginRenameFilter(filterId, name, callback, asyncState);
        }
        
        private object[] OnEndRenameFilter(System.IAsyncResult result) {
            this.EndRenameFilter(result);
            return null;
        }
        
        private void OnRenameFilterCompleted(object state) {
            if ((this.RenameFilterCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RenameFilterCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RenameFilterAsync(System.Guid filterId, string name) {
            this.RenameFilterAsync(filterId, name, null);
        }
        
        public void RenameFilterAsync(System.Guid filterId, string name, object userState) {
            if ((this.onBeginRenameFilterDelegate == null)) {
                this.onBeginRenameFilterDelegate = new BeginOperationDelegate(this.OnBeginRenameFilter);
            }
            if ((this.onEndRenameFilterDelegate == null)) {
                this.onEndRenameFilterDelegate = new EndOperationDelegate(this.OnEndRenameFilter);
            }
            if ((this.onRenameFilterCompletedDelegate == null)) {
                this.onRenameFilterCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRenameFilterCompleted);
            }
            base.InvokeAsync(this.onBeginRenameFilterDelegate, new object[] {
                        filterId,
                        name}, this.onEndRenameFilterDelegate, this.onRenameFilterCompletedDelegate, userState);
        }
        
        public void UpdateOtdr(Otdr otdr) {
            base.Channel.UpdateOtdr(otdr);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateOtdr(Otdr otdr, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateOtdr(otdr, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndUpdateOtdr(System.IAsyncResult result) {
            base.Channel.EndUpdateOtdr(result);
        }
        
        private System.IAsyncResult OnBeginUpdateOtdr(object[] inValues, System.AsyncCallback callback, object asyncState) {
            Otdr otdr = ((Otdr)(inValues[0]));
            return this.BeginUpdateOtdr(otdr, callback, asyncState);
        }
        
        private object[] OnEndUpdateOtdr(System.IAsyncResult result) {
            this.EndUpdateOtdr(result);
            return null;
        }
        
        private void OnUpdateOtdrCompleted(object state) {
            if ((this.UpdateOtdrCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateOtdrCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateOtdrAsync(Otdr otdr) {
            this.UpdateOtdrAsync(otdr, null);
        }
        
        public void UpdateOtdrAsync(Otdr otdr, object userState) {
            if ((this.onBeginUpdateOtdrDelegate == null)) {
                this.onBeginUpdateOtdrDelegate = new BeginOperationDelegate(this.OnBeginUpdateOtdr);
            }
            if ((this.onEndUpdateOtdrDelegate == null)) {
                this.onEndUpdateOtdrDelegate = new EndOperationDelegate(this.OnEndUpdateOtdr);
            }
            if ((this.onUpdateOtdrCompletedDelegate == null)) {
                this.onUpdateOtdrCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateOtdrCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateOtdrDelegate, new object[] {
                        otdr}, this.onEndUpdateOtdrDelegate, this.onUpdateOtdrCompletedDelegate, userState);
        }
        
        public void UpdateRtu(Rtu rtu) {
            base.Channel.UpdateRtu(rtu);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateRtu(Rtu rtu, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateRtu(rtu, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndUpdateRtu(System.IAsyncResult result) {
            base.Channel.EndUpdateRtu(result);
        }
        
        private System.IAsyncResult OnBeginUpdateRtu(object[] inValues, System.AsyncCallback callback, object asyncState) {
            Rtu rtu = ((Rtu)(inValues[0]));
            return this.BeginUpdateRtu(rtu, callback, asyncState);
        }
        
        private object[] OnEndUpdateRtu(System.IAsyncResult result) {
            this.EndUpdateRtu(result);
            return null;
        }
        
        private void OnUpdateRtuCompleted(object state) {
            if ((this.UpdateRtuCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateRtuCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateRtuAsync(Rtu rtu) {
            this.UpdateRtuAsync(rtu, null);
        }
        
        public void UpdateRtuAsync(Rtu rtu, object userState) {
            if ((this.onBeginUpdateRtuDelegate == null)) {
                this.onBeginUpdateRtuDelegate = new BeginOperationDelegate(this.OnBeginUpdateRtu);
            }
            if ((this.onEndUpdateRtuDelegate == null)) {
                this.onEndUpdateRtuDelegate = new EndOperationDelegate(this.OnEndUpdateRtu);
            }
            if ((this.onUpdateRtuCompletedDelegate == null)) {
                this.onUpdateRtuCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateRtuCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateRtuDelegate, new object[] {
                        rtu}, this.onEndUpdateRtuDelegate, this.onUpdateRtuCompletedDelegate, userState);
        }
        
        public void AddLocation(Location newLocation) {
            base.Channel.AddLocation(newLocation);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAddLocation(Location newLocation, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAddLocation(newLocation, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndAddLocation(System.IAsyncResult result) {
            base.Channel.EndAddLocation(result);
        }
        
        private System.IAsyncResult OnBeginAddLocation(object[] inValues, System.AsyncCallback callback, object asyncState) {
            Location newLocation = ((Location)(inValues[0]));
            return this.BeginAddLocation(newLocation, callback, asyncState);
        }
        
        private object[] OnEndAddLocation(System.IAsyncResult result) {
            this.EndAddLocation(result);
            return null;
        }
        
        private void OnAddLocationCompleted(object state) {
            if ((this.AddLocationCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.AddLocationCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void AddLocationAsync(Location newLocation) {
            this.AddLocationAsync(newLocation, null);
        }
        
        public void AddLocationAsync(Location newLocation, object userState) {
            if ((this.onBeginAddLocationDelegate == null)) {
                this.onBeginAddLocationDelegate = new BeginOperationDelegate(this.OnBeginAddLocation);
            }
            if ((this.onEndAddLocationDelegate == null)) {
                this.onEndAddLocationDelegate = new EndOperationDelegate(this.OnEndAddLocation);
            }
            if ((this.onAddLocationCompletedDelegate == null)) {
                this.onAddLocationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAddLocationCompleted);
            }
            base.InvokeAsync(this.onBeginAddLocationDelegate, new object[] {
                        newLocation}, this.onEndAddLocationDelegate, this.onAddLocationCompletedDelegate, userState);
        }
        
        public void RemoveLocation(System.Collections.Generic.List<System.Guid> locationIds) {
            base.Channel.RemoveLocation(locationIds);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRemoveLocation(System.Collections.Generic.List<System.Guid> locationIds, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRemoveLocation(locationIds, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndRemoveLocation(System.IAsyncResult result) {
            base.Channel.EndRemoveLocation(result);
        }
        
        private System.IAsyncResult OnBeginRemoveLocation(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Collections.Generic.List<System.Guid> locationIds = ((System.Collections.Generic.List<System.Guid>)(inValues[0]));
            return this.BeginRemoveLocation(locationIds, callback, asyncState);
        }
        
        private object[] OnEndRemoveLocation(System.IAsyncResult result) {
            this.EndRemoveLocation(result);
            return null;
        }
        
        private void OnRemoveLocationCompleted(object state) {
            if ((this.RemoveLocationCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RemoveLocationCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RemoveLocationAsync(System.Collections.Generic.List<System.Guid> locationIds) {
            this.RemoveLocationAsync(locationIds, null);
        }
        
        public void RemoveLocationAsync(System.Collections.Generic.List<System.Guid> locationIds, object userState) {
            if ((this.onBeginRemoveLocationDelegate == null)) {
                this.onBeginRemoveLocationDelegate = new BeginOperationDelegate(this.OnBeginRemoveLocation);
            }
            if ((this.onEndRemoveLocationDelegate == null)) {
                this.onEndRemoveLocationDelegate = new EndOperationDelegate(this.OnEndRemoveLocation);
            }
            if ((this.onRemoveLocationCompletedDelegate == null)) {
                this.onRemoveLocationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRemoveLocationCompleted);
            }
            base.InvokeAsync(this.onBeginRemoveLocationDelegate, new object[] {
                        locationIds}, this.onEndRemoveLocationDelegate, this.onRemoveLocationCompletedDelegate, userState);
        }
        
        public void UpdateLocation(System.Collections.Generic.List<Location> locations) {
            base.Channel.UpdateLocation(locations);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateLocation(System.Collections.Generic.List<Location> locations, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateLocation(locations, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndUpdateLocation(System.IAsyncResult result) {
            base.Channel.EndUpdateLocation(result);
        }
        
        private System.IAsyncResult OnBeginUpdateLocation(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Collections.Generic.List<Location> locations = ((System.Collections.Generic.List<Location>)(inValues[0]));
            return this.BeginUpdateLocation(locations, callback, asyncState);
        }
        
        private object[] OnEndUpdateLocation(System.IAsyncResult result) {
            this.EndUpdateLocation(result);
            return null;
        }
        
        private void OnUpdateLocationCompleted(object state) {
            if ((this.UpdateLocationCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateLocationCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateLocationAsync(System.Collections.Generic.List<Location> locations) {
            this.UpdateLocationAsync(locations, null);
        }
        
        public void UpdateLocationAsync(System.Collections.Generic.List<Location> locations, object userState) {
            if ((this.onBeginUpdateLocationDelegate == null)) {
                this.onBeginUpdateLocationDelegate = new BeginOperationDelegate(this.OnBeginUpdateLocation);
            }
            if ((this.onEndUpdateLocationDelegate == null)) {
                this.onEndUpdateLocationDelegate = new EndOperationDelegate(this.OnEndUpdateLocation);
            }
            if ((this.onUpdateLocationCompletedDelegate == null)) {
                this.onUpdateLocationCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateLocationCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateLocationDelegate, new object[] {
                        locations}, this.onEndUpdateLocationDelegate, this.onUpdateLocationCompletedDelegate, userState);
        }
        
        public void AddCable(Cable newCable) {
            base.Channel.AddCable(newCable);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAddCable(Cable newCable, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAddCable(newCable, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndAddCable(System.IAsyncResult result) {
            base.Channel.EndAddCable(result);
        }
        
        private System.IAsyncResult OnBeginAddCable(object[] inValues, System.AsyncCallback callback, object asyncState) {
            Cable newCable = ((Cable)(inValues[0]));
            return this.BeginAddCable(newCable, callback, asyncState);
        }
        
        private object[] OnEndAddCable(System.IAsyncResult result) {
            this.EndAddCable(result);
            return null;
        }
        
        private void OnAddCableCompleted(object state) {
            if ((this.AddCableCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.AddCableCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void AddCableAsync(Cable newCable) {
            this.AddCableAsync(newCable, null);
        }
        
        public void AddCableAsync(Cable newCable, object userState) {
            if ((this.onBeginAddCableDelegate == null)) {
                this.onBeginAddCableDelegate = new BeginOperationDelegate(this.OnBeginAddCable);
            }
            if ((this.onEndAddCableDelegate == null)) {
                this.onEndAddCableDelegate = new EndOperationDelegate(this.OnEndAddCable);
            }
            if ((this.onAddCableCompletedDelegate == null)) {
                this.onAddCableCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAddCableCompleted);
            }
            base.InvokeAsync(this.onBeginAddCableDelegate, new object[] {
                        newCable}, this.onEndAddCableDelegate, this.onAddCableCompletedDelegate, userState);
        }
        
        public void RemoveCable(System.Collections.Generic.List<System.Guid> cableIds) {
            base.Channel.RemoveCable(cableIds);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRemoveCable(System.Collections.Generic.List<System.Guid> cableIds, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRemoveCable(cableIds, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndRemoveCable(System.IAsyncResult result) {
            base.Channel.EndRemoveCable(result);
        }
        
        private System.IAsyncResult OnBeginRemoveCable(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Collections.Generic.List<System.Guid> cableIds = ((System.Collections.Generic.List<System.Guid>)(inValues[0]));
            return this.BeginRemoveCable(cableIds, callback, asyncState);
        }
        
        private object[] OnEndRemoveCable(System.IAsyncResult result) {
            this.EndRemoveCable(result);
            return null;
        }
        
        private void OnRemoveCableCompleted(object state) {
            if ((this.RemoveCableCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RemoveCableCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RemoveCableAsync(System.Collections.Generic.List<System.Guid> cableIds) {
            this.RemoveCableAsync(cableIds, null);
        }
        
        public void RemoveCableAsync(System.Collections.Generic.List<System.Guid> cableIds, object userState) {
            if ((this.onBeginRemoveCableDelegate == null)) {
                this.onBeginRemoveCableDelegate = new BeginOperationDelegate(this.OnBeginRemoveCable);
            }
            if ((this.onEndRemoveCableDelegate == null)) {
                this.onEndRemoveCableDelegate = new EndOperationDelegate(this.OnEndRemoveCable);
            }
            if ((this.onRemoveCableCompletedDelegate == null)) {
                this.onRemoveCableCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRemoveCableCompleted);
            }
            base.InvokeAsync(this.onBeginRemoveCableDelegate, new object[] {
                        cableIds}, this.onEndRemoveCableDelegate, this.onRemoveCableCompletedDelegate, userState);
        }
        
        public void UpdateCable(Cable cable) {
            base.Channel.UpdateCable(cable);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateCable(Cable cable, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateCable(cable, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndUpdateCable(System.IAsyncResult result) {
            base.Channel.EndUpdateCable(result);
        }
        
        private System.IAsyncResult OnBeginUpdateCable(object[] inValues, System.AsyncCallback callback, object asyncState) {
            Cable cable = ((Cable)(inValues[0]));
            return this.BeginUpdateCable(cable, callback, asyncState);
        }
        
        private object[] OnEndUpdateCable(System.IAsyncResult result) {
            this.EndUpdateCable(result);
            return null;
        }
        
        private void OnUpdateCableCompleted(object state) {
            if ((this.UpdateCableCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateCableCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateCableAsync(Cable cable) {
            this.UpdateCableAsync(cable, null);
        }
        
        public void UpdateCableAsync(Cable cable, object userState) {
            if ((this.onBeginUpdateCableDelegate == null)) {
                this.onBeginUpdateCableDelegate = new BeginOperationDelegate(this.OnBeginUpdateCable);
            }
            if ((this.onEndUpdateCableDelegate == null)) {
                this.onEndUpdateCableDelegate = new EndOperationDelegate(this.OnEndUpdateCable);
            }
            if ((this.onUpdateCableCompletedDelegate == null)) {
                this.onUpdateCableCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateCableCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateCableDelegate, new object[] {
                        cable}, this.onEndUpdateCableDelegate, this.onUpdateCableCompletedDelegate, userState);
        }
        
        public void AddProtoCable(ProtoCable newProtoCable) {
            base.Channel.AddProtoCable(newProtoCable);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginAddProtoCable(ProtoCable newProtoCable, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginAddProtoCable(newProtoCable, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndAddProtoCable(System.IAsyncResult result) {
            base.Channel.EndAddProtoCable(result);
        }
        
        private System.IAsyncResult OnBeginAddProtoCable(object[] inValues, System.AsyncCallback callback, object asyncState) {
            ProtoCable newProtoCable = ((ProtoCable)(inValues[0]));
            return this.BeginAddProtoCable(newProtoCable, callback, asyncState);
        }
        
        private object[] OnEndAddProtoCable(System.IAsyncResult result) {
            this.EndAddProtoCable(result);
            return null;
        }
        
        private void OnAddProtoCableCompleted(object state) {
            if ((this.AddProtoCableCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.AddProtoCableCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void AddProtoCableAsync(ProtoCable newProtoCable) {
            this.AddProtoCableAsync(newProtoCable, null);
        }
        
        public void AddProtoCableAsync(ProtoCable newProtoCable, object userState) {
            if ((this.onBeginAddProtoCableDelegate == null)) {
                this.onBeginAddProtoCableDelegate = new BeginOperationDelegate(this.OnBeginAddProtoCable);
            }
            if ((this.onEndAddProtoCableDelegate == null)) {
                this.onEndAddProtoCableDelegate = new EndOperationDelegate(this.OnEndAddProtoCable);
            }
            if ((this.onAddProtoCableCompletedDelegate == null)) {
                this.onAddProtoCableCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnAddProtoCableCompleted);
            }
            base.InvokeAsync(this.onBeginAddProtoCableDelegate, new object[] {
                        newProtoCable}, this.onEndAddProtoCableDelegate, this.onAddProtoCableCompletedDelegate, userState);
        }
        
        public void RemoveProtoCable(System.Collections.Generic.List<System.Guid> protoCableIds) {
            base.Channel.RemoveProtoCable(protoCableIds);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginRemoveProtoCable(System.Collections.Generic.List<System.Guid> protoCableIds, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginRemoveProtoCable(protoCableIds, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndRemoveProtoCable(System.IAsyncResult result) {
            base.Channel.EndRemoveProtoCable(result);
        }
        
        private System.IAsyncResult OnBeginRemoveProtoCable(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Collections.Generic.List<System.Guid> protoCableIds = ((System.Collections.Generic.List<System.Guid>)(inValues[0]));
            return this.BeginRemoveProtoCable(protoCableIds, callback, asyncState);
        }
        
        private object[] OnEndRemoveProtoCable(System.IAsyncResult result) {
            this.EndRemoveProtoCable(result);
            return null;
        }
        
        private void OnRemoveProtoCableCompleted(object state) {
            if ((this.RemoveProtoCableCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.RemoveProtoCableCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void RemoveProtoCableAsync(System.Collections.Generic.List<System.Guid> protoCableIds) {
            this.RemoveProtoCableAsync(protoCableIds, null);
        }
        
        public void RemoveProtoCableAsync(System.Collections.Generic.List<System.Guid> protoCableIds, object userState) {
            if ((this.onBeginRemoveProtoCableDelegate == null)) {
                this.onBeginRemoveProtoCableDelegate = new BeginOperationDelegate(this.OnBeginRemoveProtoCable);
            }
            if ((this.onEndRemoveProtoCableDelegate == null)) {
                this.onEndRemoveProtoCableDelegate = new EndOperationDelegate(this.OnEndRemoveProtoCable);
            }
            if ((this.onRemoveProtoCableCompletedDelegate == null)) {
                this.onRemoveProtoCableCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnRemoveProtoCableCompleted);
            }
            base.InvokeAsync(this.onBeginRemoveProtoCableDelegate, new object[] {
                        protoCableIds}, this.onEndRemoveProtoCableDelegate, this.onRemoveProtoCableCompletedDelegate, userState);
        }
        
        public void UpdateProtoCable(ProtoCable protoCable) {
            base.Channel.UpdateProtoCable(protoCable);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginUpdateProtoCable(ProtoCable protoCable, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginUpdateProtoCable(protoCable, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndUpdateProtoCable(System.IAsyncResult result) {
            base.Channel.EndUpdateProtoCable(result);
        }
        
        private System.IAsyncResult OnBeginUpdateProtoCable(object[] inValues, System.AsyncCallback callback, object asyncState) {
            ProtoCable protoCable = ((ProtoCable)(inValues[0]));
            return this.BeginUpdateProtoCable(protoCable, callback, asyncState);
        }
        
        private object[] OnEndUpdateProtoCable(System.IAsyncResult result) {
            this.EndUpdateProtoCable(result);
            return null;
        }
        
        private void OnUpdateProtoCableCompleted(object state) {
            if ((this.UpdateProtoCableCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.UpdateProtoCableCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void UpdateProtoCableAsync(ProtoCable protoCable) {
            this.UpdateProtoCableAsync(protoCable, null);
        }
        
        public void UpdateProtoCableAsync(ProtoCable protoCable, object userState) {
            if ((this.onBeginUpdateProtoCableDelegate == null)) {
                this.onBeginUpdateProtoCableDelegate = new BeginOperationDelegate(this.OnBeginUpdateProtoCable);
            }
            if ((this.onEndUpdateProtoCableDelegate == null)) {
                this.onEndUpdateProtoCableDelegate = new EndOperationDelegate(this.OnEndUpdateProtoCable);
            }
            if ((this.onUpdateProtoCableCompletedDelegate == null)) {
                this.onUpdateProtoCableCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnUpdateProtoCableCompleted);
            }
            base.InvokeAsync(this.onBeginUpdateProtoCableDelegate, new object[] {
                        protoCable}, this.onEndUpdateProtoCableDelegate, this.onUpdateProtoCableCompletedDelegate, userState);
        }
        
        public bool CreateSamples() {
            return base.Channel.CreateSamples();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCreateSamples(System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCreateSamples(callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndCreateSamples(System.IAsyncResult result) {
            return base.Channel.EndCreateSamples(result);
        }
        
        private System.IAsyncResult OnBeginCreateSamples(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return this.BeginCreateSamples(callback, asyncState);
        }
        
        private object[] OnEndCreateSamples(System.IAsyncResult result) {
            bool retVal = this.EndCreateSamples(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCreateSamplesCompleted(object state) {
            if ((this.CreateSamplesCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.CreateSamplesCompleted(this, new CreateSamplesCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CreateSamplesAsync() {
            this.CreateSamplesAsync(null);
        }
        
        public void CreateSamplesAsync(object userState) {
            if ((this.onBeginCreateSamplesDelegate == null)) {
                this.onBeginCreateSamplesDelegate = new BeginOperationDelegate(this.OnBeginCreateSamples);
            }
            if ((this.onEndCreateSamplesDelegate == null)) {
                this.onEndCreateSamplesDelegate = new EndOperationDelegate(this.OnEndCreateSamples);
            }
            if ((this.onCreateSamplesCompletedDelegate == null)) {
                this.onCreateSamplesCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCreateSamplesCompleted);
            }
            base.InvokeAsync(this.onBeginCreateSamplesDelegate, null, this.onEndCreateSamplesDelegate, this.onCreateSamplesCompletedDelegate, userState);
        }
    }
}
