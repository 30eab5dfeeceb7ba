[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class UnsubscribeRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("Unsubscribe")]
    public MideDor.OnvifEvents.Unsubscribe Unsubscribe;
    
    public UnsubscribeRequest() {
    }
    
    public UnsubscribeRequest(MideDor.OnvifEvents.Unsubscribe Unsubscribe) {
        this.Unsubscribe = Unsubscribe;
    }
}
