[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class PauseSubscriptionResponseMessage {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("PauseSubscriptionResponse")]
    public MideDor.OnvifEvents.PauseSubscriptionResponse PauseSubscriptionResponse;
    
    public PauseSubscriptionResponseMessage() {
    }
    
    public PauseSubscriptionResponseMessage(MideDor.OnvifEvents.PauseSubscriptionResponse PauseSubscriptionResponse) {
        this.PauseSubscriptionResponse = PauseSubscriptionResponse;
    }
}
