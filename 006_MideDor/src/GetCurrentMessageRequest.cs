[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class GetCurrentMessageRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("GetCurrentMessage")]
    public MideDor.OnvifEvents.GetCurrentMessage GetCurrentMessage;
    
    public GetCurrentMessageRequest() {
    }
    
    public GetCurrentMessageRequest(MideDor.OnvifEvents.GetCurrentMessage GetCurrentMessage) {
        this.GetCurrentMessage = GetCurrentMessage;
    }
}
