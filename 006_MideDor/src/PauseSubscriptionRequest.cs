[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class PauseSubscriptionRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("PauseSubscription")]
    public MideDor.OnvifEvents.PauseSubscription PauseSubscription;
    
    public PauseSubscriptionRequest() {
    }
    
    public PauseSubscriptionRequest(MideDor.OnvifEvents.PauseSubscription PauseSubscription) {
        this.PauseSubscription = PauseSubscription;
    }
}
