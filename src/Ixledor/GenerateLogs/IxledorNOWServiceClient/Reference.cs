//------------------------------------------------------------------------------
// The client of the Ixledor NOW service, as a service reference has it, trimmed to the call
// this program makes. Its endpoint is in App.config.
//------------------------------------------------------------------------------

namespace Ixledor.GenerateLogs.IxledorNOWServiceClient {
    
    
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="IxledorNOWServiceClient.IIxledorWCF")]
    public interface IIxledorWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IIxledorWCF/GetDumpLog", ReplyAction="http://tempuri.org/IIxledorWCF/GetDumpLogResponse")]
        void GetDumpLog(string dumpDir);
    }
    
    public partial class IxledorWCFClient : System.ServiceModel.ClientBase<Ixledor.GenerateLogs.IxledorNOWServiceClient.IIxledorWCF>, Ixledor.GenerateLogs.IxledorNOWServiceClient.IIxledorWCF {
        
        public IxledorWCFClient() {
        }
        
        public void GetDumpLog(string dumpDir) {
            base.Channel.GetDumpLog(dumpDir);
        }
    }
}
