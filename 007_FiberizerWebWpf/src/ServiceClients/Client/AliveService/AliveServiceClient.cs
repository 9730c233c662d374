// The client of the AliveService contract (AliveService.cs) and its data contract, as svcutil writes them.
namespace FiberizerWeb.AliveService {
    
    /// <summary>
    /// Each member forwards to the channel that ClientBase opens for the AliveService contract; the
    /// client keeps no state of its own and has no retry or fallback.
    /// </summary>
    public class AliveServiceClient : System.ServiceModel.ClientBase<AliveService>, AliveService {
        
        /// <summary>
        /// Binding and address both come from the caller, so no endpoint configuration is read for
        /// this client.
        /// </summary>
        public AliveServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void IsAlive() {
            base.Channel.IsAlive();
        }
        
        public System.Threading.Tasks.Task IsAliveAsync() {
            return base.Channel.IsAliveAsync();
        }
        
        public string GetVersion() {
            return base.Channel.GetVersion();
        }
        
        public System.Threading.Tasks.Task<string> GetVersionAsync() {
            return base.Channel.GetVersionAsync();
        }
        
        /// <summary>
        /// A fault or channel error from any of these calls reaches the caller as the call's
        /// exception, since nothing here catches it.
        /// </summary>
        public FiberizerShared.ConnectionInfo GetConnectionInfo() {
            return base.Channel.GetConnectionInfo();
        }
        
        public System.Threading.Tasks.Task<FiberizerShared.ConnectionInfo> GetConnectionInfoAsync() {
            return base.Channel.GetConnectionInfoAsync();
        }
    }
}

namespace FiberizerShared {
    
    // A cloud server: its site (WCF services, shares, hubs) and where its REST API answers.
    [System.Runtime.Serialization.DataContractAttribute()]
    public class ConnectionInfo {
        
        /// <summary>
        /// Both properties go on the wire under their member names, so renaming one changes the
        /// data contract.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ServerUrl { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ApiUrl { get; set; }
    }
}
