// The completed-event arguments of the generated WCF client (Reference.cs), as svcutil writes them.
namespace FiberizerWeb.FiberizerWebDataOperationsService {
    
    public partial class ApplyChangeSetCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        /// <summary>
        /// The service's reply is the first element, and it is the only one read; the rest of the
        /// array, if any, is ignored.
        /// </summary>
        private object[] results;
        /// <summary>
        /// The array is stored as given; error, cancellation and user state are kept by
        /// AsyncCompletedEventArgs.
        /// </summary>
        public ApplyChangeSetCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// RaiseExceptionIfNecessary throws InvalidOperationException if the call was cancelled, or
        /// a TargetInvocationException wrapping the call's error, before any cast. Otherwise the
        /// reply is cast to SorCalculateData, and a null reply comes through as null.
        /// </summary>
        public global::FiberizerShared.SorCalculateData Result { get { base.RaiseExceptionIfNecessary(); return ((global::FiberizerShared.SorCalculateData)(this.results[0])); } }
    }
    
    public partial class GetFilePositionInAllCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        /// <summary>
        /// Unlike Result, the constructor checks nothing; a null results array fails only when
        /// Result is read.
        /// </summary>
        public GetFilePositionInAllCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// The same check comes first; results[0] is then unboxed as int, so a null there throws
        /// NullReferenceException and a boxed value of another type throws InvalidCastException.
        /// </summary>
        public int Result { get { base.RaiseExceptionIfNecessary(); return ((int)(this.results[0])); } }
    }
    
    public partial class GetFilePositionInRootCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetFilePositionInRootCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// As above, the error or cancellation is rethrown before the first element is unboxed to
        /// int.
        /// </summary>
        public int Result { get { base.RaiseExceptionIfNecessary(); return ((int)(this.results[0])); } }
    }
    
    public partial class GetFilePositionInTagCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetFilePositionInTagCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Reading Result on a failed call throws instead of returning a default number; checking
        /// Error first avoids the exception.
        /// </summary>
        public int Result { get { base.RaiseExceptionIfNecessary(); return ((int)(this.results[0])); } }
    }
    
    public partial class GetFilePositionInReportsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetFilePositionInReportsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// The int is taken from results[0] after the base check and comes back only on success.
        /// </summary>
        public int Result { get { base.RaiseExceptionIfNecessary(); return ((int)(this.results[0])); } }
    }
    
    public partial class GetFilePositionInReportCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetFilePositionInReportCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Throws on cancellation or error; otherwise the boxed int in the first slot is returned.
        /// </summary>
        public int Result { get { base.RaiseExceptionIfNecessary(); return ((int)(this.results[0])); } }
    }
    
    public partial class GetFilePositionInProtoCableCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetFilePositionInProtoCableCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Same unboxing as the other int results: only an int boxed in results[0] casts cleanly.
        /// </summary>
        public int Result { get { base.RaiseExceptionIfNecessary(); return ((int)(this.results[0])); } }
    }
    
    public partial class GetFilePositionInOtdrCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetFilePositionInOtdrCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Cancelled calls throw InvalidOperationException here rather than yielding a number.
        /// </summary>
        public int Result { get { base.RaiseExceptionIfNecessary(); return ((int)(this.results[0])); } }
    }
    
    public partial class GetFilePositionInRouteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetFilePositionInRouteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// The base check runs on every read of Result, not once, so each read of a failed call
        /// throws again.
        /// </summary>
        public int Result { get { base.RaiseExceptionIfNecessary(); return ((int)(this.results[0])); } }
    }
    
    public partial class GetFilePositionInRootRouteCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetFilePositionInRootRouteCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Like its siblings, reads only the first result and unboxes it to int.
        /// </summary>
        public int Result { get { base.RaiseExceptionIfNecessary(); return ((int)(this.results[0])); } }
    }
    
    public partial class GetFilePositionInCableInstancesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetFilePositionInCableInstancesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// An error or cancellation is rethrown, then results[0] is unboxed to int.
        /// </summary>
        public int Result { get { base.RaiseExceptionIfNecessary(); return ((int)(this.results[0])); } }
    }
    
    public partial class GetAnalyzedChangeSetCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetAnalyzedChangeSetCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A string reply is cast, not unboxed, so a null reply is returned as null.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }
    
    public partial class GetAnalyzedFileBodyCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetAnalyzedFileBodyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Returns the same array held in results[0], not a copy, after the base check.
        /// </summary>
        public byte[] Result { get { base.RaiseExceptionIfNecessary(); return ((byte[])(this.results[0])); } }
    }
    
    public partial class UploadFilesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        /// <summary>
        /// userState is the object passed with the asynchronous call, handed back through the base
        /// UserState.
        /// </summary>
        public UploadFilesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Cast to UploadFilesResult after the check; a reply of another type throws
        /// InvalidCastException.
        /// </summary>
        public global::FiberizerShared.UploadFilesResult Result { get { base.RaiseExceptionIfNecessary(); return ((global::FiberizerShared.UploadFilesResult)(this.results[0])); } }
    }
    
    public partial class UploadBidirFilesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public UploadBidirFilesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Read the same way as the UploadFiles result, cast to UploadBidirFilesResult.
        /// </summary>
        public global::FiberizerShared.UploadBidirFilesResult Result { get { base.RaiseExceptionIfNecessary(); return ((global::FiberizerShared.UploadBidirFilesResult)(this.results[0])); } }
    }
    
    public partial class GetSorFileNamesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetSorFileNamesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// The list is handed out as held, so changes made by one reader are seen by the next read
        /// of Result.
        /// </summary>
        public System.Collections.Generic.List<FiberizerShared.FileName> Result { get { base.RaiseExceptionIfNecessary(); return ((System.Collections.Generic.List<FiberizerShared.FileName>)(this.results[0])); } }
    }
    
    public partial class GetFileNamesWithExtensionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetFileNamesWithExtensionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Cast to a list of FileFullName; a null reply comes back as null rather than an empty
        /// list.
        /// </summary>
        public System.Collections.Generic.List<FiberizerShared.FileFullName> Result { get { base.RaiseExceptionIfNecessary(); return ((System.Collections.Generic.List<FiberizerShared.FileFullName>)(this.results[0])); } }
    }
    
    public partial class IsNewCableInstanceFileNameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public IsNewCableInstanceFileNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// The bool is unboxed, so the reply must be a boxed bool; on failure it is never defaulted
        /// to false, and the read throws instead.
        /// </summary>
        public bool Result { get { base.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); } }
    }
    
    public partial class GetReportTemplateTagBodyAsyncCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetReportTemplateTagBodyAsyncCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A byte array reply, read like GetAnalyzedFileBody's: the check, then a reference cast.
        /// </summary>
        public byte[] Result { get { base.RaiseExceptionIfNecessary(); return ((byte[])(this.results[0])); } }
    }
    
    public partial class GetStandardComponentsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetStandardComponentsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A list of Connector from the SchemeEditorShared.V2 namespace, cast from the first
        /// element.
        /// </summary>
        public System.Collections.Generic.List<SchemeEditorShared.V2.Connector> Result { get { base.RaiseExceptionIfNecessary(); return ((System.Collections.Generic.List<SchemeEditorShared.V2.Connector>)(this.results[0])); } }
    }
    
    public partial class GetInfrastructureCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetInfrastructureCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// The unqualified Infrastructure and Filter names are resolved from this namespace
        /// outward, unlike the global::-qualified types elsewhere in this file.
        /// </summary>
        public Infrastructure Result { get { base.RaiseExceptionIfNecessary(); return ((Infrastructure)(this.results[0])); } }
    }
    
    public partial class GetWavelengthsFromOltsFilesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetWavelengthsFromOltsFilesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A list of strings; the check precedes the cast, as in every Result here.
        /// </summary>
        public System.Collections.Generic.List<string> Result { get { base.RaiseExceptionIfNecessary(); return ((System.Collections.Generic.List<string>)(this.results[0])); } }
    }
    
    public partial class GetUserFistNameAndLastNameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetUserFistNameAndLastNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A single string, returned as the service sent it.
        /// </summary>
        public string Result { get { base.RaiseExceptionIfNecessary(); return ((string)(this.results[0])); } }
    }
    
    public partial class GetFiltersCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public GetFiltersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// A list of Filter, named without qualification; cast after the check.
        /// </summary>
        public System.Collections.Generic.List<Filter> Result { get { base.RaiseExceptionIfNecessary(); return ((System.Collections.Generic.List<Filter>)(this.results[0])); } }
    }
    
    public partial class AddFilterCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public AddFilterCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Guid is a value type, so results[0] is unboxed, and a null there throws rather than
        /// giving Guid.Empty.
        /// </summary>
        public System.Guid Result { get { base.RaiseExceptionIfNecessary(); return ((System.Guid)(this.results[0])); } }
    }
    
    public partial class CreateSamplesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public CreateSamplesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// An unboxed bool after the base check.
        /// </summary>
        public bool Result { get { base.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); } }
    }
}
