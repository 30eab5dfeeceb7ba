[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class ResumeSubscriptionRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("ResumeSubscription")]
    public MideDor.OnvifEvents.ResumeSubscription ResumeSubscription;
    
    public ResumeSubscriptionRequest() {
    }
    
    public ResumeSubscriptionRequest(MideDor.OnvifEvents.ResumeSubscription ResumeSubscription) {
        this.ResumeSubscription = ResumeSubscription;
    }
}
