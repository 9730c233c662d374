// The client of the site's ASP.NET authentication service (Authentication.svc), as svcutil writes it: the one operation
// the program calls, IsLoggedIn, with its event-based asynchronous form.
namespace FiberizerWeb.AuthenticationService {
    
    /// <summary>
    /// The namespace and action strings address the IsLoggedIn message on the wire and must match
    /// the service's contract exactly, or the call fails.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://asp.net/ApplicationServices/v200", ConfigurationName="AuthenticationService.AuthenticationService")]
    public interface AuthenticationService {
        
        /// <summary>
        /// AsyncPattern makes this Begin method and EndIsLoggedIn one IsLoggedIn operation; the
        /// contract offers no synchronous call.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(AsyncPattern=true, Action="http://asp.net/ApplicationServices/v200/AuthenticationService/IsLoggedIn", ReplyAction="http://asp.net/ApplicationServices/v200/AuthenticationService/IsLoggedInResponse")]
        System.IAsyncResult BeginIsLoggedIn(System.AsyncCallback callback, object asyncState);
        
        bool EndIsLoggedIn(System.IAsyncResult result);
    }
    
    public class IsLoggedInCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;
        public IsLoggedInCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Throws the call's error, or throws if the call was cancelled, before reading results[0],
        /// which is the bool that OnEndIsLoggedIn packed; handlers should check Error first.
        /// </summary>
        public bool Result { get { base.RaiseExceptionIfNecessary(); return ((bool)(this.results[0])); } }
    }
    
    public class AuthenticationServiceClient : System.ServiceModel.ClientBase<AuthenticationService> {
        
        /// <summary>
        /// These three delegates are made on the first IsLoggedInAsync call and reused on later
        /// ones.
        /// </summary>
        private BeginOperationDelegate onBeginIsLoggedInDelegate;
        
        private EndOperationDelegate onEndIsLoggedInDelegate;
        
        private System.Threading.SendOrPostCallback onIsLoggedInCompletedDelegate;
        
        public AuthenticationServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public event System.EventHandler<IsLoggedInCompletedEventArgs> IsLoggedInCompleted;
        
        private System.IAsyncResult OnBeginIsLoggedIn(object[] inValues, System.AsyncCallback callback, object asyncState) {
            return base.Channel.BeginIsLoggedIn(callback, asyncState);
        }
        
        /// <summary>
        /// Wraps the bool in an array because InvokeAsync passes results on as object[].
        /// </summary>
        private object[] OnEndIsLoggedIn(System.IAsyncResult result) {
            return new object[] { base.Channel.EndIsLoggedIn(result) };
        }
        
        /// <summary>
        /// InvokeAsync posts this to the synchronization context that was current when
        /// IsLoggedInAsync was called, so a call from the UI thread has its handlers run there;
        /// with no subscriber the result is dropped.
        /// </summary>
        private void OnIsLoggedInCompleted(object state) {
            if ((this.IsLoggedInCompleted != null)) {
                InvokeAsyncCompletedEventArgs e = ((InvokeAsyncCompletedEventArgs)(state));
                this.IsLoggedInCompleted(this, new IsLoggedInCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState));
            }
        }
        
        public void IsLoggedInAsync() {
            if ((this.onBeginIsLoggedInDelegate == null)) {
                this.onBeginIsLoggedInDelegate = new BeginOperationDelegate(this.OnBeginIsLoggedIn);
            }
            if ((this.onEndIsLoggedInDelegate == null)) {
                this.onEndIsLoggedInDelegate = new EndOperationDelegate(this.OnEndIsLoggedIn);
            }
            if ((this.onIsLoggedInCompletedDelegate == null)) {
                this.onIsLoggedInCompletedDelegate = new System.Threading.SendOrPostCallback(this.OnIsLoggedInCompleted);
            }
            // InvokeAsync calls OnBeginIsLoggedIn, then OnEndIsLoggedIn on the reply, then
            // OnIsLoggedInCompleted; with no inputs and a null user state, every completion
            // carries a null UserState, so overlapping calls can't be matched to their results.
            base.InvokeAsync(this.onBeginIsLoggedInDelegate, null, this.onEndIsLoggedInDelegate, this.onIsLoggedInCompletedDelegate, null);
        }
    }
}
