namespace Gardalor.ClientServer.Onvif.ServiceReferences.Event
{
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.ServiceModel;
    using System.ComponentModel;

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    internal class PauseSubscriptionResponse1
    {
        
        [MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
        public PauseSubscriptionResponse PauseSubscriptionResponse;
        
        public PauseSubscriptionResponse1()
        {
        }
        
        public PauseSubscriptionResponse1(PauseSubscriptionResponse PauseSubscriptionResponse)
        {
            this.PauseSubscriptionResponse = PauseSubscriptionResponse;
        }
    }
}
