[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class ResumeSubscriptionResponseMessage {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("ResumeSubscriptionResponse")]
    public MideDor.OnvifEvents.ResumeSubscriptionResponse ResumeSubscriptionResponse;
    
    public ResumeSubscriptionResponseMessage() {
    }
    
    public ResumeSubscriptionResponseMessage(MideDor.OnvifEvents.ResumeSubscriptionResponse ResumeSubscriptionResponse) {
        this.ResumeSubscriptionResponse = ResumeSubscriptionResponse;
    }
}
