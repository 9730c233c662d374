// The completed-event arguments of the generated WCF client (Reference.cs), as svcutil writes them.
namespace FiberizerWeb.LorvarelService {
    
    public partial class GetZipStreamCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        /// <summary>
        /// The operation's return values in order; each Result getter reads only element 0.
        /// </summary>
        private object[] results;
        /// <summary>
        /// The generated client fills this when a call ends; exception and cancelled go to the base
        /// class, which keeps them as Error and Cancelled for RaiseExceptionIfNecessary to check.
        /// </summary>
        public GetZipStreamCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Reading Result after a failed call throws a TargetInvocationException wrapping Error,
        /// and after a cancelled call an InvalidOperationException, so a Completed handler checks
        /// Error and Cancelled first; only after that check is results[0] cast to a byte array.
        /// </summary>
        public byte[] Result { get { base.RaiseExceptionIfNecessary(); return ((byte[])(this.results[0])); } }
    }
    
    public partial class ConvertEverySorFileToCsvAndZipCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public ConvertEverySorFileToCsvAndZipCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A cast to a reference type lets null through, so a call that returned no array gives a
        /// null Result rather than an exception.
        /// </summary>
        public byte[] Result { get { base.RaiseExceptionIfNecessary(); return ((byte[])(this.results[0])); } }
    }
    
    public partial class GetCollectionAsZipCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetCollectionAsZipCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Same read as the other byte-array results: the base check first, then element 0 cast to
        /// byte[].
        /// </summary>
        public byte[] Result { get { base.RaiseExceptionIfNecessary(); return ((byte[])(this.results[0])); } }
    }
    
    public partial class CreateCompareManyCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public CreateCompareManyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Guid is a value type, so this is an unboxing: a null element throws a
        /// NullReferenceException and an element of another type throws an InvalidCastException.
        /// </summary>
        public System.Guid Result { get { base.RaiseExceptionIfNecessary(); return ((System.Guid)(this.results[0])); } }
    }
    
    public partial class CreateLinkMapCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public CreateLinkMapCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Unboxes a Guid from element 0 after the error and cancellation check, like the other
        /// Guid results.
        /// </summary>
        public System.Guid Result { get { base.RaiseExceptionIfNecessary(); return ((System.Guid)(this.results[0])); } }
    }
    
    public partial class GenerateBidirCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GenerateBidirCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Same Guid unboxing as above; it needs a non-null Guid in results[0] whenever the call
        /// succeeded.
        /// </summary>
        public System.Guid Result { get { base.RaiseExceptionIfNecessary(); return ((System.Guid)(this.results[0])); } }
    }
    
    public partial class GetRefreshedCableInstanceParametersCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetRefreshedCableInstanceParametersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Cast to the CableInstanceParameters data contract of this namespace; a null element
        /// gives a null Result.
        /// </summary>
        public CableInstanceParameters Result { get { base.RaiseExceptionIfNecessary(); return ((CableInstanceParameters)(this.results[0])); } }
    }
    
    public partial class CreateBidirLinkCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public CreateBidirLinkCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A bool unboxing: a successful call must carry a boolean in element 0, because null
        /// cannot be unboxed to bool.
        /// </summary>
        public bool Result { get { base.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); } }
    }
    
    public partial class GenerateOxSchemeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GenerateOxSchemeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Guid unboxing behind the base check; the value comes straight from results[0].
        /// </summary>
        public System.Guid Result { get { base.RaiseExceptionIfNecessary(); return ((System.Guid)(this.results[0])); } }
    }
    
    public partial class CreateRelationFromCableInstanceToSorCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public CreateRelationFromCableInstanceToSorCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Unboxes the boolean result; reading it on a cancelled call throws rather than returning
        /// false.
        /// </summary>
        public bool Result { get { base.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); } }
    }
    
    public partial class GenerateCableInstanceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GenerateCableInstanceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Guid result read the same way as the other Guid-returning operations.
        /// </summary>
        public System.Guid Result { get { base.RaiseExceptionIfNecessary(); return ((System.Guid)(this.results[0])); } }
    }
    
    public partial class GetFirstCableInstanceFileNameHavingProtoFiberIdCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetFirstCableInstanceFileNameHavingProtoFiberIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A string cast lets a null element through as a null Result.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }
    
    public partial class GenerateCableInstanceReportCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GenerateCableInstanceReportCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Guid unboxing after the base check, like the other Guid results.
        /// </summary>
        public System.Guid Result { get { base.RaiseExceptionIfNecessary(); return ((System.Guid)(this.results[0])); } }
    }
    
    public partial class GetAutomaticSorGenParametersCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetAutomaticSorGenParametersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Cast to SorGenParameters from the FiberizerShared namespace, not to a type declared in
        /// this client's namespace.
        /// </summary>
        public FiberizerShared.SorGenParameters Result { get { base.RaiseExceptionIfNecessary(); return ((FiberizerShared.SorGenParameters)(this.results[0])); } }
    }
    
    public partial class GenerateSorCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GenerateSorCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Guid unboxing; an Error set by the client makes this getter throw instead of returning
        /// Guid.Empty.
        /// </summary>
        public System.Guid Result { get { base.RaiseExceptionIfNecessary(); return ((System.Guid)(this.results[0])); } }
    }
}
