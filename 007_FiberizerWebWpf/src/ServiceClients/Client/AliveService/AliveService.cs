namespace FiberizerWeb.AliveService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AliveService.AliveService")]
    public interface AliveService {
        
        // CODEGEN: Generating message contract since the operation IsAlive is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/AliveService/IsAlive", ReplyAction="http://tempuri.org/AliveService/IsAliveResponse")]
        void IsAlive();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/AliveService/IsAlive", ReplyAction="http://tempuri.org/AliveService/IsAliveResponse")]
        System.Threading.Tasks.Task IsAliveAsync();
        
        // CODEGEN: Generating message contract since the wrapper name (GetVersionResult) of message GetVersionResponse does not match the default value (GetVersion)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/AliveService/GetVersion", ReplyAction="http://tempuri.org/AliveService/GetVersionResponse")]
        string GetVersion();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/AliveService/GetVersion", ReplyAction="http://tempuri.org/AliveService/GetVersionResponse")]
        System.Threading.Tasks.Task<string> GetVersionAsync();
        
        // CODEGEN: Generating message contract since the wrapper name (GetConnectionInfoResult) of message GetConnectionInfoResponse does not match the default value (GetConnectionInfo)
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/AliveService/GetConnectionInfo", ReplyAction="http://tempuri.org/AliveService/GetConnectionInfoResponse")]
        FiberizerShared.ConnectionInfo GetConnectionInfo();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/AliveService/GetConnectionInfo", ReplyAction="http://tempuri.org/AliveService/GetConnectionInfoResponse")]
        System.Threading.Tasks.Task<FiberizerShared.ConnectionInfo> GetConnectionInfoAsync();
    }
}
