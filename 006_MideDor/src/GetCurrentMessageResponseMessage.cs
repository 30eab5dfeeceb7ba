[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class GetCurrentMessageResponseMessage {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("GetCurrentMessageResponse")]
    public MideDor.OnvifEvents.GetCurrentMessageResponse GetCurrentMessageResponse;
    
    public GetCurrentMessageResponseMessage() {
    }
    
    public GetCurrentMessageResponseMessage(MideDor.OnvifEvents.GetCurrentMessageResponse GetCurrentMessageResponse) {
        this.GetCurrentMessageResponse = GetCurrentMessageResponse;
    }
}
