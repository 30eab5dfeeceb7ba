namespace Gardalor.ClientServer.Onvif.ServiceReferences.Event
{
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.ServiceModel;
    using Gardalor.ClientServer.Onvif.ServiceReferences.Event;
    using System.ComponentModel;

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(IsWrapped=false)]
    internal class ResumeSubscriptionRequest
    {
        
        [MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
        public ResumeSubscription ResumeSubscription;
        
        public ResumeSubscriptionRequest()
        {
        }
        
        public ResumeSubscriptionRequest(ResumeSubscription ResumeSubscription)
        {
            this.ResumeSubscription = ResumeSubscription;
        }
    }
}
