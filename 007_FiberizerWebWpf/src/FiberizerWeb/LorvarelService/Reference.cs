namespace FiberizerWeb.LorvarelService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LorvarelServiceClient : System.ServiceModel.ClientBase<LorvarelService>, LorvarelService {
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginGetZipStreamDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndGetZipStreamDelegate;
        
        private System.Threading.SendOrPostCallback onGetZipStreamCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginConvertEverySorFileToCsvAndZipDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndConvertEverySorFileToCsvAndZipDelegate;
        
        private System.Threading.SendOrPostCallback onConvertEverySorFileToCsvAndZipCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginGetCollectionAsZipDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndGetCollectionAsZipDelegate;
        
        private System.Threading.SendOrPostCallback onGetCollectionAsZipCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginCreateCompareManyDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndCreateCompareManyDelegate;
        
        private System.Threading.SendOrPostCallback onCreateCompareManyCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginCreateLinkMapDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndCreateLinkMapDelegate;
        
        private System.Threading.SendOrPostCallback onCreateLinkMapCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginGenerateBidirDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndGenerateBidirDelegate;
        
        private System.Threading.SendOrPostCallback onGenerateBidirCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginGetRefreshedCableInstanceParametersDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndGetRefreshedCableInstanceParametersDelegate;
        
        private System.Threading.SendOrPostCallback onGetRefreshedCableInstanceParametersCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginSetEventLossThresholdDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndSetEventLossThresholdDelegate;
        
        private System.Threading.SendOrPostCallback onSetEventLossThresholdCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginCreateBidirLinkDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndCreateBidirLinkDelegate;
        
        private System.Threading.SendOrPostCallback onCreateBidirLinkCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginGenerateOxSchemeDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndGenerateOxSchemeDelegate;
        
        private System.Threading.SendOrPostCallback onGenerateOxSchemeCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginCreateRelationFromCableInstanceToSorDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndCreateRelationFromCableInstanceToSorDelegate;
        
        private System.Threading.SendOrPostCallback onCreateRelationFromCableInstanceToSorCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginGenerateCableInstanceDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndGenerateCableInstanceDelegate;
        
        private System.Threading.SendOrPostCallback onGenerateCableInstanceCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginGetFirstCableInstanceFileNameHavingProtoFiberIdDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndGetFirstCableInstanceFileNameHavingProtoFiberIdDelegate;
        
        private System.Threading.SendOrPostCallback onGetFirstCableInstanceFileNameHavingProtoFiberIdCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginGenerateCableInstanceReportDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndGenerateCableInstanceReportDelegate;
        
        private System.Threading.SendOrPostCallback onGenerateCableInstanceReportCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginGetAutomaticSorGenParametersDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndGetAutomaticSorGenParametersDelegate;
        
        private System.Threading.SendOrPostCallback onGetAutomaticSorGenParametersCompletedDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate onBeginGenerateSorDelegate;
        
        private System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate onEndGenerateSorDelegate;
        
        private System.Threading.SendOrPostCallback onGenerateSorCompletedDelegate;

        public LorvarelServiceClient() {
        }
        
        public LorvarelServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public LorvarelServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LorvarelServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LorvarelServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        public event System.EventHandler<GetZipStreamCompletedEventArgs> GetZipStreamCompleted;
        
        public event System.EventHandler<ConvertEverySorFileToCsvAndZipCompletedEventArgs> ConvertEverySorFileToCsvAndZipCompleted;
        
        public event System.EventHandler<GetCollectionAsZipCompletedEventArgs> GetCollectionAsZipCompleted;
        
        public event System.EventHandler<CreateCompareManyCompletedEventArgs> CreateCompareManyCompleted;
        
        public event System.EventHandler<CreateLinkMapCompletedEventArgs> CreateLinkMapCompleted;
        
        public event System.EventHandler<GenerateBidirCompletedEventArgs> GenerateBidirCompleted;
        
        public event System.EventHandler<GetRefreshedCableInstanceParametersCompletedEventArgs> GetRefreshedCableInstanceParametersCompleted;
        
        public event System.EventHandler<System.ComponentModel.AsyncCompletedEventArgs> SetEventLossThresholdCompleted;
        
        public event System.EventHandler<CreateBidirLinkCompletedEventArgs> CreateBidirLinkCompleted;
        
        public event System.EventHandler<GenerateOxSchemeCompletedEventArgs> GenerateOxSchemeCompleted;
        
        public event System.EventHandler<CreateRelationFromCableInstanceToSorCompletedEventArgs> CreateRelationFromCableInstanceToSorCompleted;
        
        public event System.EventHandler<GenerateCableInstanceCompletedEventArgs> GenerateCableInstanceCompleted;
        
        public event System.EventHandler<GetFirstCableInstanceFileNameHavingProtoFiberIdCompletedEventArgs> GetFirstCableInstanceFileNameHavingProtoFiberIdCompleted;
        
        public event System.EventHandler<GenerateCableInstanceReportCompletedEventArgs> GenerateCableInstanceReportCompleted;
        
        public event System.EventHandler<GetAutomaticSorGenParametersCompletedEventArgs> GetAutomaticSorGenParametersCompleted;
        
        public event System.EventHandler<GenerateSorCompletedEventArgs> GenerateSorCompleted;
        
        public byte[] GetZipStream(System.Collections.Generic.List<System.Guid> fileIds) {
            return base.Channel.GetZipStream(fileIds);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetZipStream(System.Collections.Generic.List<System.Guid> fileIds, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetZipStream(fileIds, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndGetZipStream(System.IAsyncResult result) {
            return base.Channel.EndGetZipStream(result);
        }
        
        private System.IAsyncResult OnBeginGetZipStream(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Collections.Generic.List<System.Guid> fileIds = ((System.Collections.Generic.List<System.Guid>)(inValues[0]));
            return this.BeginGetZipStream(fileIds, callback, asyncState);
        }
        
        private object[] OnEndGetZipStream(System.IAsyncResult result) {
            byte[] retVal = this.EndGetZipStream(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetZipStreamCompleted(object state) {
            if ((this.GetZipStreamCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetZipStreamCompleted(this, new GetZipStreamCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetZipStreamAsync(System.Collections.Generic.List<System.Guid> fileIds) {
            this.GetZipStreamAsync(fileIds, null);
        }
        
        public void GetZipStreamAsync(System.Collections.Generic.List<System.Guid> fileIds, object userState) {
            if ((this.onBeginGetZipStreamDelegate == null)) {
                this.onBeginGetZipStreamDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginGetZipStream);
            }
            if ((this.onEndGetZipStreamDelegate == null)) {
                this.onEndGetZipStreamDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndGetZipStream);
            }
            if ((this.onGetZipStreamCompletedDelegate == null)) {
                this.onGetZipStreamCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetZipStreamCompleted);
            }
            base.InvokeAsync(this.onBeginGetZipStreamDelegate, new object[] {
                        fileIds}, this.onEndGetZipStreamDelegate, this.onGetZipStreamCompletedDelegate, userState);
        }
        
        public byte[] ConvertEverySorFileToCsvAndZip(System.Collections.Generic.List<System.Guid> fileIds) {
            return base.Channel.ConvertEverySorFileToCsvAndZip(fileIds);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginConvertEverySorFileToCsvAndZip(System.Collections.Generic.List<System.Guid> fileIds, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginConvertEverySorFileToCsvAndZip(fileIds, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndConvertEverySorFileToCsvAndZip(System.IAsyncResult result) {
            return base.Channel.EndConvertEverySorFileToCsvAndZip(result);
        }
        
        private System.IAsyncResult OnBeginConvertEverySorFileToCsvAndZip(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Collections.Generic.List<System.Guid> fileIds = ((System.Collections.Generic.List<System.Guid>)(inValues[0]));
            return this.BeginConvertEverySorFileToCsvAndZip(fileIds, callback, asyncState);
        }
        
        private object[] OnEndConvertEverySorFileToCsvAndZip(System.IAsyncResult result) {
            byte[] retVal = this.EndConvertEverySorFileToCsvAndZip(result);
            return new object[] {
                    retVal};
        }
        
        private void OnConvertEverySorFileToCsvAndZipCompleted(object state) {
            if ((this.ConvertEverySorFileToCsvAndZipCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.ConvertEverySorFileToCsvAndZipCompleted(this, new ConvertEverySorFileToCsvAndZipCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void ConvertEverySorFileToCsvAndZipAsync(System.Collections.Generic.List<System.Guid> fileIds) {
            this.ConvertEverySorFileToCsvAndZipAsync(fileIds, null);
        }
        
        public void ConvertEverySorFileToCsvAndZipAsync(System.Collections.Generic.List<System.Guid> fileIds, object userState) {
            if ((this.onBeginConvertEverySorFileToCsvAndZipDelegate == null)) {
                this.onBeginConvertEverySorFileToCsvAndZipDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginConvertEverySorFileToCsvAndZip);
            }
            if ((this.onEndConvertEverySorFileToCsvAndZipDelegate == null)) {
                this.onEndConvertEverySorFileToCsvAndZipDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndConvertEverySorFileToCsvAndZip);
            }
            if ((this.onConvertEverySorFileToCsvAndZipCompletedDelegate == null)) {
                this.onConvertEverySorFileToCsvAndZipCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnConvertEverySorFileToCsvAndZipCompleted);
            }
            base.InvokeAsync(this.onBeginConvertEverySorFileToCsvAndZipDelegate, new object[] {
                        fileIds}, this.onEndConvertEverySorFileToCsvAndZipDelegate, this.onConvertEverySorFileToCsvAndZipCompletedDelegate, userState);
        }
        
        public byte[] GetCollectionAsZip(System.Guid collectionId) {
            return base.Channel.GetCollectionAsZip(collectionId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetCollectionAsZip(System.Guid collectionId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetCollectionAsZip(collectionId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public byte[] EndGetCollectionAsZip(System.IAsyncResult result) {
            return base.Channel.EndGetCollectionAsZip(result);
        }
        
        private System.IAsyncResult OnBeginGetCollectionAsZip(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid collectionId = ((System.Guid)(inValues[0]));
            return this.BeginGetCollectionAsZip(collectionId, callback, asyncState);
        }
        
        private object[] OnEndGetCollectionAsZip(System.IAsyncResult result) {
            byte[] retVal = this.EndGetCollectionAsZip(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetCollectionAsZipCompleted(object state) {
            if ((this.GetCollectionAsZipCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetCollectionAsZipCompleted(this, new GetCollectionAsZipCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetCollectionAsZipAsync(System.Guid collectionId) {
            this.GetCollectionAsZipAsync(collectionId, null);
        }
        
        public void GetCollectionAsZipAsync(System.Guid collectionId, object userState) {
            if ((this.onBeginGetCollectionAsZipDelegate == null)) {
                this.onBeginGetCollectionAsZipDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginGetCollectionAsZip);
            }
            if ((this.onEndGetCollectionAsZipDelegate == null)) {
                this.onEndGetCollectionAsZipDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndGetCollectionAsZip);
            }
            if ((this.onGetCollectionAsZipCompletedDelegate == null)) {
                this.onGetCollectionAsZipCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetCollectionAsZipCompleted);
            }
            base.InvokeAsync(this.onBeginGetCollectionAsZipDelegate, new object[] {
                        collectionId}, this.onEndGetCollectionAsZipDelegate, this.onGetCollectionAsZipCompletedDelegate, userState);
        }
        
        public System.Guid CreateCompareMany(System.Nullable<System.Guid> collectionId, string name, System.Collections.Generic.List<System.Guid> ids) {
            return base.Channel.CreateCompareMany(collectionId, name, ids);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCreateCompareMany(System.Nullable<System.Guid> collectionId, string name, System.Collections.Generic.List<System.Guid> ids, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCreateCompareMany(collectionId, name, ids, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.Guid EndCreateCompareMany(System.IAsyncResult result) {
            return base.Channel.EndCreateCompareMany(result);
        }
        
        private System.IAsyncResult OnBeginCreateCompareMany(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Nullable<System.Guid> collectionId = ((System.Nullable<System.Guid>)(inValues[0]));
            string name = ((string)(inValues[1]));
            System.Collections.Generic.List<System.Guid> ids = ((System.Collections.Generic.List<System.Guid>)(inValues[2]));
            return this.BeginCreateCompareMany(collectionId, name, ids, callback, asyncState);
        }
        
        private object[] OnEndCreateCompareMany(System.IAsyncResult result) {
            System.Guid retVal = this.EndCreateCompareMany(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCreateCompareManyCompleted(object state) {
            if ((this.CreateCompareManyCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.CreateCompareManyCompleted(this, new CreateCompareManyCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CreateCompareManyAsync(System.Nullable<System.Guid> collectionId, string name, System.Collections.Generic.List<System.Guid> ids) {
            this.CreateCompareManyAsync(collectionId, name, ids, null);
        }
        
        public void CreateCompareManyAsync(System.Nullable<System.Guid> collectionId, string name, System.Collections.Generic.List<System.Guid> ids, object userState) {
            if ((this.onBeginCreateCompareManyDelegate == null)) {
                this.onBeginCreateCompareManyDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginCreateCompareMany);
            }
            if ((this.onEndCreateCompareManyDelegate == null)) {
                this.onEndCreateCompareManyDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndCreateCompareMany);
            }
            if ((this.onCreateCompareManyCompletedDelegate == null)) {
                this.onCreateCompareManyCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCreateCompareManyCompleted);
            }
            base.InvokeAsync(this.onBeginCreateCompareManyDelegate, new object[] {
                        collectionId,
                        name,
                        ids}, this.onEndCreateCompareManyDelegate, this.onCreateCompareManyCompletedDelegate, userState);
        }
        
        public System.Guid CreateLinkMap(System.Nullable<System.Guid> collectionId, string name, System.Collections.Generic.List<System.Guid> ids, double macrobendThreshold) {
            return base.Channel.CreateLinkMap(collectionId, name, ids, macrobendThreshold);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCreateLinkMap(System.Nullable<System.Guid> collectionId, string name, System.Collections.Generic.List<System.Guid> ids, double macrobendThreshold, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCreateLinkMap(collectionId, name, ids, macrobendThreshold, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.Guid EndCreateLinkMap(System.IAsyncResult result) {
            return base.Channel.EndCreateLinkMap(result);
        }
        
        private System.IAsyncResult OnBeginCreateLinkMap(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Nullable<System.Guid> collectionId = ((System.Nullable<System.Guid>)(inValues[0]));
            string name = ((string)(inValues[1]));
            System.Collections.Generic.List<System.Guid> ids = ((System.Collections.Generic.List<System.Guid>)(inValues[2]));
            double macrobendThreshold = ((double)(inValues[3]));
            return this.BeginCreateLinkMap(collectionId, name, ids, macrobendThreshold, callback, asyncState);
        }
        
        private object[] OnEndCreateLinkMap(System.IAsyncResult result) {
            System.Guid retVal = this.EndCreateLinkMap(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCreateLinkMapCompleted(object state) {
            if ((this.CreateLinkMapCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.CreateLinkMapCompleted(this, new CreateLinkMapCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CreateLinkMapAsync(System.Nullable<System.Guid> collectionId, string name, System.Collections.Generic.List<System.Guid> ids, double macrobendThreshold) {
            this.CreateLinkMapAsync(collectionId, name, ids, macrobendThreshold, null);
        }
        
        public void CreateLinkMapAsync(System.Nullable<System.Guid> collectionId, string name, System.Collections.Generic.List<System.Guid> ids, double macrobendThreshold, object userState) {
            if ((this.onBeginCreateLinkMapDelegate == null)) {
                this.onBeginCreateLinkMapDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginCreateLinkMap);
            }
            if ((this.onEndCreateLinkMapDelegate == null)) {
                this.onEndCreateLinkMapDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndCreateLinkMap);
            }
            if ((this.onCreateLinkMapCompletedDelegate == null)) {
                this.onCreateLinkMapCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCreateLinkMapCompleted);
            }
            base.InvokeAsync(this.onBeginCreateLinkMapDelegate, new object[] {
                        collectionId,
                        name,
                        ids,
                        macrobendThreshold}, this.onEndCreateLinkMapDelegate, this.onCreateLinkMapCompletedDelegate, userState);
        }
        
        public System.Guid GenerateBidir(System.Nullable<System.Guid> collectionId, FiberizerShared.BidirSource bidirSource) {
            return base.Channel.GenerateBidir(collectionId, bidirSource);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGenerateBidir(System.Nullable<System.Guid> collectionId, FiberizerShared.BidirSource bidirSource, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGenerateBidir(collectionId, bidirSource, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.Guid EndGenerateBidir(System.IAsyncResult result) {
            return base.Channel.EndGenerateBidir(result);
        }
        
        private System.IAsyncResult OnBeginGenerateBidir(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Nullable<System.Guid> collectionId = ((System.Nullable<System.Guid>)(inValues[0]));
            FiberizerShared.BidirSource bidirSource = ((FiberizerShared.BidirSource)(inValues[1]));
            return this.BeginGenerateBidir(collectionId, bidirSource, callback, asyncState);
        }
        
        private object[] OnEndGenerateBidir(System.IAsyncResult result) {
            System.Guid retVal = this.EndGenerateBidir(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGenerateBidirCompleted(object state) {
            if ((this.GenerateBidirCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.GenerateBidirCompleted(this, new GenerateBidirCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GenerateBidirAsync(System.Nullable<System.Guid> collectionId, FiberizerShared.BidirSource bidirSource) {
            this.GenerateBidirAsync(collectionId, bidirSource, null);
        }
        
        public void GenerateBidirAsync(System.Nullable<System.Guid> collectionId, FiberizerShared.BidirSource bidirSource, object userState) {
            if ((this.onBeginGenerateBidirDelegate == null)) {
                this.onBeginGenerateBidirDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginGenerateBidir);
            }
            if ((this.onEndGenerateBidirDelegate == null)) {
                this.onEndGenerateBidirDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndGenerateBidir);
            }
            if ((this.onGenerateBidirCompletedDelegate == null)) {
                this.onGenerateBidirCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGenerateBidirCompleted);
            }
            base.InvokeAsync(this.onBeginGenerateBidirDelegate, new object[] {
                        collectionId,
                        bidirSource}, this.onEndGenerateBidirDelegate, this.onGenerateBidirCompletedDelegate, userState);
        }
        
        public CableInstanceParameters GetRefreshedCableInstanceParameters(System.Guid cableInstanceFileId) {
            return base.Channel.GetRefreshedCableInstanceParameters(cableInstanceFileId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetRefreshedCableInstanceParameters(System.Guid cableInstanceFileId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetRefreshedCableInstanceParameters(cableInstanceFileId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public CableInstanceParameters EndGetRefreshedCableInstanceParameters(System.IAsyncResult result) {
            return base.Channel.EndGetRefreshedCableInstanceParameters(result);
        }
        
        private System.IAsyncResult OnBeginGetRefreshedCableInstanceParameters(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid cableInstanceFileId = ((System.Guid)(inValues[0]));
            return this.BeginGetRefreshedCableInstanceParameters(cableInstanceFileId, callback, asyncState);
        }
        
        private object[] OnEndGetRefreshedCableInstanceParameters(System.IAsyncResult result) {
            CableInstanceParameters retVal = this.EndGetRefreshedCableInstanceParameters(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetRefreshedCableInstanceParametersCompleted(object state) {
            if ((this.GetRefreshedCableInstanceParametersCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetRefreshedCableInstanceParametersCompleted(this, new GetRefreshedCableInstanceParametersCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetRefreshedCableInstanceParametersAsync(System.Guid cableInstanceFileId) {
            this.GetRefreshedCableInstanceParametersAsync(cableInstanceFileId, null);
        }
        
        public void GetRefreshedCableInstanceParametersAsync(System.Guid cableInstanceFileId, object userState) {
            if ((this.onBeginGetRefreshedCableInstanceParametersDelegate == null)) {
                this.onBeginGetRefreshedCableInstanceParametersDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginGetRefreshedCableInstanceParameters);
            }
            if ((this.onEndGetRefreshedCableInstanceParametersDelegate == null)) {
                this.onEndGetRefreshedCableInstanceParametersDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndGetRefreshedCableInstanceParameters);
            }
            if ((this.onGetRefreshedCableInstanceParametersCompletedDelegate == null)) {
                this.onGetRefreshedCableInstanceParametersCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetRefreshedCableInstanceParametersCompleted);
            }
            base.InvokeAsync(this.onBeginGetRefreshedCableInstanceParametersDelegate, new object[] {
                        cableInstanceFileId}, this.onEndGetRefreshedCableInstanceParametersDelegate, this.onGetRefreshedCableInstanceParametersCompletedDelegate, userState);
        }
        
        public void SetEventLossThreshold(System.Guid cableInstanceFileId, double eventLossThreshold) {
            base.Channel.SetEventLossThreshold(cableInstanceFileId, eventLossThreshold);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginSetEventLossThreshold(System.Guid cableInstanceFileId, double eventLossThreshold, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginSetEventLossThreshold(cableInstanceFileId, eventLossThreshold, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public void EndSetEventLossThreshold(System.IAsyncResult result) {
            base.Channel.EndSetEventLossThreshold(result);
        }
        
        private System.IAsyncResult OnBeginSetEventLossThreshold(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid cableInstanceFileId = ((System.Guid)(inValues[0]));
            double eventLossThreshold = ((double)(inValues[1]));
            return this.BeginSetEventLossThreshold(cableInstanceFileId, eventLossThreshold, callback, asyncState);
        }
        
        private object[] OnEndSetEventLossThreshold(System.IAsyncResult result) {
            this.EndSetEventLossThreshold(result);
            return null;
        }
        
        private void OnSetEventLossThresholdCompleted(object state) {
            if ((this.SetEventLossThresholdCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.SetEventLossThresholdCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void SetEventLossThresholdAsync(System.Guid cableInstanceFileId, double eventLossThreshold) {
            this.SetEventLossThresholdAsync(cableInstanceFileId, eventLossThreshold, null);
        }
        
        public void SetEventLossThresholdAsync(System.Guid cableInstanceFileId, double eventLossThreshold, object userState) {
            if ((this.onBeginSetEventLossThresholdDelegate == null)) {
                this.onBeginSetEventLossThresholdDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginSetEventLossThreshold);
            }
            if ((this.onEndSetEventLossThresholdDelegate == null)) {
                this.onEndSetEventLossThresholdDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndSetEventLossThreshold);
            }
            if ((this.onSetEventLossThresholdCompletedDelegate == null)) {
                this.onSetEventLossThresholdCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnSetEventLossThresholdCompleted);
            }
            base.InvokeAsync(this.onBeginSetEventLossThresholdDelegate, new object[] {
                        cableInstanceFileId,
                        eventLossThreshold}, this.onEndSetEventLossThresholdDelegate, this.onSetEventLossThresholdCompletedDelegate, userState);
        }
        
        public bool CreateBidirLink(System.Collections.Generic.List<FiberizerShared.BidirSource> bidirSources) {
            return base.Channel.CreateBidirLink(bidirSources);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCreateBidirLink(System.Collections.Generic.List<FiberizerShared.BidirSource> bidirSources, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCreateBidirLink(bidirSources, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndCreateBidirLink(System.IAsyncResult result) {
            return base.Channel.EndCreateBidirLink(result);
        }
        
        private System.IAsyncResult OnBeginCreateBidirLink(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Collections.Generic.List<FiberizerShared.BidirSource> bidirSources = ((System.Collections.Generic.List<FiberizerShared.BidirSource>)(inValues[0]));
            return this.BeginCreateBidirLink(bidirSources, callback, asyncState);
        }
        
        private object[] OnEndCreateBidirLink(System.IAsyncResult result) {
            bool retVal = this.EndCreateBidirLink(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCreateBidirLinkCompleted(object state) {
            if ((this.CreateBidirLinkCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.CreateBidirLinkCompleted(this, new CreateBidirLinkCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CreateBidirLinkAsync(System.Collections.Generic.List<FiberizerShared.BidirSource> bidirSources) {
            this.CreateBidirLinkAsync(bidirSources, null);
        }
        
        public void CreateBidirLinkAsync(System.Collections.Generic.List<FiberizerShared.BidirSource> bidirSources, object userState) {
            if ((this.onBeginCreateBidirLinkDelegate == null)) {
                this.onBeginCreateBidirLinkDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginCreateBidirLink);
            }
            if ((this.onEndCreateBidirLinkDelegate == null)) {
                this.onEndCreateBidirLinkDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndCreateBidirLink);
            }
            if ((this.onCreateBidirLinkCompletedDelegate == null)) {
                this.onCreateBidirLinkCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCreateBidirLinkCompleted);
            }
            base.InvokeAsync(this.onBeginCreateBidirLinkDelegate, new object[] {
                        bidirSources}, this.onEndCreateBidirLinkDelegate, this.onCreateBidirLinkCompletedDelegate, userState);
        }
        
        public System.Guid GenerateOxScheme(System.Nullable<System.Guid> collectionId, string name, System.Guid sorId) {
            return base.Channel.GenerateOxScheme(collectionId, name, sorId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGenerateOxScheme(System.Nullable<System.Guid> collectionId, string name, System.Guid sorId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGenerateOxScheme(collectionId, name, sorId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.Guid EndGenerateOxScheme(System.IAsyncResult result) {
            return base.Channel.EndGenerateOxScheme(result);
        }
        
        private System.IAsyncResult OnBeginGenerateOxScheme(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Nullable<System.Guid> collectionId = ((System.Nullable<System.Guid>)(inValues[0]));
            string name = ((string)(inValues[1]));
            System.Guid sorId = ((System.Guid)(inValues[2]));
            return this.BeginGenerateOxScheme(collectionId, name, sorId, callback, asyncState);
        }
        
        private object[] OnEndGenerateOxScheme(System.IAsyncResult result) {
            System.Guid retVal = this.EndGenerateOxScheme(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGenerateOxSchemeCompleted(object state) {
            if ((this.GenerateOxSchemeCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.GenerateOxSchemeCompleted(this, new GenerateOxSchemeCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GenerateOxSchemeAsync(System.Nullable<System.Guid> collectionId, string name, System.Guid sorId) {
            this.GenerateOxSchemeAsync(collectionId, name, sorId, null);
        }
        
        public void GenerateOxSchemeAsync(System.Nullable<System.Guid> collectionId, string name, System.Guid sorId, object userState) {
            if ((this.onBeginGenerateOxSchemeDelegate == null)) {
                this.onBeginGenerateOxSchemeDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginGenerateOxScheme);
            }
            if ((this.onEndGenerateOxSchemeDelegate == null)) {
                this.onEndGenerateOxSchemeDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndGenerateOxScheme);
            }
            if ((this.onGenerateOxSchemeCompletedDelegate == null)) {
                this.onGenerateOxSchemeCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGenerateOxSchemeCompleted);
            }
            base.InvokeAsync(this.onBeginGenerateOxSchemeDelegate, new object[] {
                        collectionId,
                        name,
                        sorId}, this.onEndGenerateOxSchemeDelegate, this.onGenerateOxSchemeCompletedDelegate, userState);
        }
        
        public bool CreateRelationFromCableInstanceToSor(System.Guid cableInstanceId, System.Guid sorId) {
            return base.Channel.CreateRelationFromCableInstanceToSor(cableInstanceId, sorId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginCreateRelationFromCableInstanceToSor(System.Guid cableInstanceId, System.Guid sorId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginCreateRelationFromCableInstanceToSor(cableInstanceId, sorId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public bool EndCreateRelationFromCableInstanceToSor(System.IAsyncResult result) {
            return base.Channel.EndCreateRelationFromCableInstanceToSor(result);
        }
        
        private System.IAsyncResult OnBeginCreateRelationFromCableInstanceToSor(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid cableInstanceId = ((System.Guid)(inValues[0]));
            System.Guid sorId = ((System.Guid)(inValues[1]));
            return this.BeginCreateRelationFromCableInstanceToSor(cableInstanceId, sorId, callback, asyncState);
        }
        
        private object[] OnEndCreateRelationFromCableInstanceToSor(System.IAsyncResult result) {
            bool retVal = this.EndCreateRelationFromCableInstanceToSor(result);
            return new object[] {
                    retVal};
        }
        
        private void OnCreateRelationFromCableInstanceToSorCompleted(object state) {
            if ((this.CreateRelationFromCableInstanceToSorCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.CreateRelationFromCableInstanceToSorCompleted(this, new CreateRelationFromCableInstanceToSorCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void CreateRelationFromCableInstanceToSorAsync(System.Guid cableInstanceId, System.Guid sorId) {
            this.CreateRelationFromCableInstanceToSorAsync(cableInstanceId, sorId, null);
        }
        
        public void CreateRelationFromCableInstanceToSorAsync(System.Guid cableInstanceId, System.Guid sorId, object userState) {
            if ((this.onBeginCreateRelationFromCableInstanceToSorDelegate == null)) {
                this.onBeginCreateRelationFromCableInstanceToSorDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginCreateRelationFromCableInstanceToSor);
            }
            if ((this.onEndCreateRelationFromCableInstanceToSorDelegate == null)) {
                this.onEndCreateRelationFromCableInstanceToSorDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndCreateRelationFromCableInstanceToSor);
            }
            if ((this.onCreateRelationFromCableInstanceToSorCompletedDelegate == null)) {
                this.onCreateRelationFromCableInstanceToSorCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnCreateRelationFromCableInstanceToSorCompleted);
            }
            base.InvokeAsync(this.onBeginCreateRelationFromCableInstanceToSorDelegate, new object[] {
                        cableInstanceId,
                        sorId}, this.onEndCreateRelationFromCableInstanceToSorDelegate, this.onCreateRelationFromCableInstanceToSorCompletedDelegate, userState);
        }
        
        public System.Guid GenerateCableInstance(System.Guid protoCableId, string cableInstanceName, CableInstanceParameters cableInstanceParameters) {
            return base.Channel.GenerateCableInstance(protoCableId, cableInstanceName, cableInstanceParameters);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGenerateCableInstance(System.Guid protoCableId, string cableInstanceName, CableInstanceParameters cableInstanceParameters, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGenerateCableInstance(protoCableId, cableInstanceName, cableInstanceParameters, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.Guid EndGenerateCableInstance(System.IAsyncResult result) {
            return base.Channel.EndGenerateCableInstance(result);
        }
        
        private System.IAsyncResult OnBeginGenerateCableInstance(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid protoCableId = ((System.Guid)(inValues[0]));
            string cableInstanceName = ((string)(inValues[1]));
            CableInstanceParameters cableInstanceParameters = ((CableInstanceParameters)(inValues[2]));
            return this.BeginGenerateCableInstance(protoCableId, cableInstanceName, cableInstanceParameters, callback, asyncState);
        }
        
        private object[] OnEndGenerateCableInstance(System.IAsyncResult result) {
            System.Guid retVal = this.EndGenerateCableInstance(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGenerateCableInstanceCompleted(object state) {
            if ((this.GenerateCableInstanceCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.GenerateCableInstanceCompleted(this, new GenerateCableInstanceCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GenerateCableInstanceAsync(System.Guid protoCableId, string cableInstanceName, CableInstanceParameters cableInstanceParameters) {
            this.GenerateCableInstanceAsync(protoCableId, cableInstanceName, cableInstanceParameters, null);
        }
        
        public void GenerateCableInstanceAsync(System.Guid protoCableId, string cableInstanceName, CableInstanceParameters cableInstanceParameters, object userState) {
            if ((this.onBeginGenerateCableInstanceDelegate == null)) {
                this.onBeginGenerateCableInstanceDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginGenerateCableInstance);
            }
            if ((this.onEndGenerateCableInstanceDelegate == null)) {
                this.onEndGenerateCableInstanceDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndGenerateCableInstance);
            }
            if ((this.onGenerateCableInstanceCompletedDelegate == null)) {
                this.onGenerateCableInstanceCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGenerateCableInstanceCompleted);
            }
            base.InvokeAsync(this.onBeginGenerateCableInstanceDelegate, new object[] {
                        protoCableId,
                        cableInstanceName,
                        cableInstanceParameters}, this.onEndGenerateCableInstanceDelegate, this.onGenerateCableInstanceCompletedDelegate, userState);
        }
        
        public string GetFirstCableInstanceFileNameHavingProtoFiberId(System.Guid protoFiberId) {
            return base.Channel.GetFirstCableInstanceFileNameHavingProtoFiberId(protoFiberId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetFirstCableInstanceFileNameHavingProtoFiberId(System.Guid protoFiberId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetFirstCableInstanceFileNameHavingProtoFiberId(protoFiberId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public string EndGetFirstCableInstanceFileNameHavingProtoFiberId(System.IAsyncResult result) {
            return base.Channel.EndGetFirstCableInstanceFileNameHavingProtoFiberId(result);
        }
        
        private System.IAsyncResult OnBeginGetFirstCableInstanceFileNameHavingProtoFiberId(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid protoFiberId = ((System.Guid)(inValues[0]));
            return this.BeginGetFirstCableInstanceFileNameHavingProtoFiberId(protoFiberId, callback, asyncState);
        }
        
        private object[] OnEndGetFirstCableInstanceFileNameHavingProtoFiberId(System.IAsyncResult result) {
            string retVal = this.EndGetFirstCableInstanceFileNameHavingProtoFiberId(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetFirstCableInstanceFileNameHavingProtoFiberIdCompleted(object state) {
            if ((this.GetFirstCableInstanceFileNameHavingProtoFiberIdCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetFirstCableInstanceFileNameHavingProtoFiberIdCompleted(this, new GetFirstCableInstanceFileNameHavingProtoFiberIdCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetFirstCableInstanceFileNameHavingProtoFiberIdAsync(System.Guid protoFiberId) {
            this.GetFirstCableInstanceFileNameHavingProtoFiberIdAsync(protoFiberId, null);
        }
        
        public void GetFirstCableInstanceFileNameHavingProtoFiberIdAsync(System.Guid protoFiberId, object userState) {
            if ((this.onBeginGetFirstCableInstanceFileNameHavingProtoFiberIdDelegate == null)) {
                this.onBeginGetFirstCableInstanceFileNameHavingProtoFiberIdDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginGetFirstCableInstanceFileNameHavingProtoFiberId);
            }
            if ((this.onEndGetFirstCableInstanceFileNameHavingProtoFiberIdDelegate == null)) {
                this.onEndGetFirstCableInstanceFileNameHavingProtoFiberIdDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndGetFirstCableInstanceFileNameHavingProtoFiberId);
            }
            if ((this.onGetFirstCableInstanceFileNameHavingProtoFiberIdCompletedDelegate == null)) {
                this.onGetFirstCableInstanceFileNameHavingProtoFiberIdCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetFirstCableInstanceFileNameHavingProtoFiberIdCompleted);
            }
            base.InvokeAsync(this.onBeginGetFirstCableInstanceFileNameHavingProtoFiberIdDelegate, new object[] {
                        protoFiberId}, this.onEndGetFirstCableInstanceFileNameHavingProtoFiberIdDelegate, this.onGetFirstCableInstanceFileNameHavingProtoFiberIdCompletedDelegate, userState);
        }
        
        public System.Guid GenerateCableInstanceReport(string name, System.Guid reportId, System.Guid cableInstanceId, FiberizerShared.ReportGenerator.ReportMedia reportMedia, System.Collections.Generic.Dictionary<string, object> settings, string locale, System.TimeSpan timeZoneOffset) {
            return base.Channel.GenerateCableInstanceReport(name, reportId, cableInstanceId, reportMedia, settings, locale, timeZoneOffset);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGenerateCableInstanceReport(string name, System.Guid reportId, System.Guid cableInstanceId, FiberizerShared.ReportGenerator.ReportMedia reportMedia, System.Collections.Generic.Dictionary<string, object> settings, string locale, System.TimeSpan timeZoneOffset, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGenerateCableInstanceReport(name, reportId, cableInstanceId, reportMedia, settings, locale, timeZoneOffset, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.Guid EndGenerateCableInstanceReport(System.IAsyncResult result) {
            return base.Channel.EndGenerateCableInstanceReport(result);
        }
        
        private System.IAsyncResult OnBeginGenerateCableInstanceReport(object[] inValues, System.AsyncCallback callback, object asyncState) {
            string name = ((string)(inValues[0]));
            System.Guid reportId = ((System.Guid)(inValues[1]));
            System.Guid cableInstanceId = ((System.Guid)(inValues[2]));
            FiberizerShared.ReportGenerator.ReportMedia reportMedia = ((FiberizerShared.ReportGenerator.ReportMedia)(inValues[3]));
            System.Collections.Generic.Dictionary<string, object> settings = ((System.Collections.Generic.Dictionary<string, object>)(inValues[4]));
            string locale = ((string)(inValues[5]));
            System.TimeSpan timeZoneOffset = ((System.TimeSpan)(inValues[6]));
            return this.BeginGenerateCableInstanceReport(name, reportId, cableInstanceId, reportMedia, settings, locale, timeZoneOffset, callback, asyncState);
        }
        
        private object[] OnEndGenerateCableInstanceReport(System.IAsyncResult result) {
            System.Guid retVal = this.EndGenerateCableInstanceReport(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGenerateCableInstanceReportCompleted(object state) {
            if ((this.GenerateCableInstanceReportCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.GenerateCableInstanceReportCompleted(this, new GenerateCableInstanceReportCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GenerateCableInstanceReportAsync(string name, System.Guid reportId, System.Guid cableInstanceId, FiberizerShared.ReportGenerator.ReportMedia reportMedia, System.Collections.Generic.Dictionary<string, object> settings, string locale, System.TimeSpan timeZoneOffset) {
            this.GenerateCableInstanceReportAsync(name, reportId, cableInstanceId, reportMedia, settings, locale, timeZoneOffset, null);
        }
        
        public void GenerateCableInstanceReportAsync(string name, System.Guid reportId, System.Guid cableInstanceId, FiberizerShared.ReportGenerator.ReportMedia reportMedia, System.Collections.Generic.Dictionary<string, object> settings, string locale, System.TimeSpan timeZoneOffset, object userState) {
            if ((this.onBeginGenerateCableInstanceReportDelegate == null)) {
                this.onBeginGenerateCableInstanceReportDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginGenerateCableInstanceReport);
            }
            if ((this.onEndGenerateCableInstanceReportDelegate == null)) {
                this.onEndGenerateCableInstanceReportDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndGenerateCableInstanceReport);
            }
            if ((this.onGenerateCableInstanceReportCompletedDelegate == null)) {
                this.onGenerateCableInstanceReportCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGenerateCableInstanceReportCompleted);
            }
            base.InvokeAsync(this.onBeginGenerateCableInstanceReportDelegate, new object[] {
                        name,
                        reportId,
                        cableInstanceId,
                        reportMedia,
                        settings,
                        locale,
                        timeZoneOffset}, this.onEndGenerateCableInstanceReportDelegate, this.onGenerateCableInstanceReportCompletedDelegate, userState);
        }
        
        public FiberizerShared.SorGenParameters GetAutomaticSorGenParameters(System.Guid schemeId, System.Guid otdrId, double wavelength) {
            return base.Channel.GetAutomaticSorGenParameters(schemeId, otdrId, wavelength);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGetAutomaticSorGenParameters(System.Guid schemeId, System.Guid otdrId, double wavelength, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGetAutomaticSorGenParameters(schemeId, otdrId, wavelength, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public FiberizerShared.SorGenParameters EndGetAutomaticSorGenParameters(System.IAsyncResult result) {
            return base.Channel.EndGetAutomaticSorGenParameters(result);
        }
        
        private System.IAsyncResult OnBeginGetAutomaticSorGenParameters(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Guid schemeId = ((System.Guid)(inValues[0]));
            System.Guid otdrId = ((System.Guid)(inValues[1]));
            double wavelength = ((double)(inValues[2]));
            return this.BeginGetAutomaticSorGenParameters(schemeId, otdrId, wavelength, callback, asyncState);
        }
        
        private object[] OnEndGetAutomaticSorGenParameters(System.IAsyncResult result) {
            FiberizerShared.SorGenParameters retVal = this.EndGetAutomaticSorGenParameters(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGetAutomaticSorGenParametersCompleted(object state) {
            if ((this.GetAutomaticSorGenParametersCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.GetAutomaticSorGenParametersCompleted(this, new GetAutomaticSorGenParametersCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GetAutomaticSorGenParametersAsync(System.Guid schemeId, System.Guid otdrId, double wavelength) {
            this.GetAutomaticSorGenParametersAsync(schemeId, otdrId, wavelength, null);
        }
        
        public void GetAutomaticSorGenParametersAsync(System.Guid schemeId, System.Guid otdrId, double wavelength, object userState) {
            if ((this.onBeginGetAutomaticSorGenParametersDelegate == null)) {
                this.onBeginGetAutomaticSorGenParametersDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginGetAutomaticSorGenParameters);
            }
            if ((this.onEndGetAutomaticSorGenParametersDelegate == null)) {
                this.onEndGetAutomaticSorGenParametersDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndGetAutomaticSorGenParameters);
            }
            if ((this.onGetAutomaticSorGenParametersCompletedDelegate == null)) {
                this.onGetAutomaticSorGenParametersCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGetAutomaticSorGenParametersCompleted);
            }
            base.InvokeAsync(this.onBeginGetAutomaticSorGenParametersDelegate, new object[] {
                        schemeId,
                        otdrId,
                        wavelength}, this.onEndGetAutomaticSorGenParametersDelegate, this.onGetAutomaticSorGenParametersCompletedDelegate, userState);
        }
        
        public System.Guid GenerateSor(System.Nullable<System.Guid> collectionId, string sorName, System.Guid fileId, MeasurementParameters measurementParameters, System.Guid otdrId) {
            return base.Channel.GenerateSor(collectionId, sorName, fileId, measurementParameters, otdrId);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.IAsyncResult BeginGenerateSor(System.Nullable<System.Guid> collectionId, string sorName, System.Guid fileId, MeasurementParameters measurementParameters, System.Guid otdrId, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginGenerateSor(collectionId, sorName, fileId, measurementParameters, otdrId, callback, asyncState);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public System.Guid EndGenerateSor(System.IAsyncResult result) {
            return base.Channel.EndGenerateSor(result);
        }
        
        private System.IAsyncResult OnBeginGenerateSor(object[] inValues, System.AsyncCallback callback, object asyncState) {
            System.Nullable<System.Guid> collectionId = ((System.Nullable<System.Guid>)(inValues[0]));
            string sorName = ((string)(inValues[1]));
            System.Guid fileId = ((System.Guid)(inValues[2]));
            MeasurementParameters measurementParameters = ((MeasurementParameters)(inValues[3]));
            System.Guid otdrId = ((System.Guid)(inValues[4]));
            return this.BeginGenerateSor(collectionId, sorName, fileId, measurementParameters, otdrId, callback, asyncState);
        }
        
        private object[] OnEndGenerateSor(System.IAsyncResult result) {
            System.Guid retVal = this.EndGenerateSor(result);
            return new object[] {
                    retVal};
        }
        
        private void OnGenerateSorCompleted(object state) {
            if ((this.GenerateSorCompleted != null)) {
                System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs e = ((System.ServiceModel.ClientBase<LorvarelService>.InvokeAsyncCompletedEventArgs)(state));
                this.GenerateSorCompleted(this, new GenerateSorCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void GenerateSorAsync(System.Nullable<System.Guid> collectionId, string sorName, System.Guid fileId, MeasurementParameters measurementParameters, System.Guid otdrId) {
            this.GenerateSorAsync(collectionId, sorName, fileId, measurementParameters, otdrId, null);
        }
        
        public void GenerateSorAsync(System.Nullable<System.Guid> collectionId, string sorName, System.Guid fileId, MeasurementParameters measurementParameters, System.Guid otdrId, object userState) {
            if ((this.onBeginGenerateSorDelegate == null)) {
                this.onBeginGenerateSorDelegate = new System.ServiceModel.ClientBase<LorvarelService>.BeginOperationDelegate(this.OnBeginGenerateSor);
            }
            if ((this.onEndGenerateSorDelegate == null)) {
                this.onEndGenerateSorDelegate = new System.ServiceModel.ClientBase<LorvarelService>.EndOperationDelegate(this.OnEndGenerateSor);
            }
            if ((this.onGenerateSorCompletedDelegate == null)) {
                this.onGenerateSorCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnGenerateSorCompleted);
            }
            base.InvokeAsync(this.onBeginGenerateSorDelegate, new object[] {
                        collectionId,
                        sorName,
                        fileId,
                        measurementParameters,
                        otdrId}, this.onEndGenerateSorDelegate, this.onGenerateSorCompletedDelegate, userState);
        }
    }
}
