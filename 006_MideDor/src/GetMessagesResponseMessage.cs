[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class GetMessagesResponseMessage {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("GetMessagesResponse")]
    public MideDor.OnvifEvents.GetMessagesResponse GetMessagesResponse;
    
    public GetMessagesResponseMessage() {
    }
    
    public GetMessagesResponseMessage(MideDor.OnvifEvents.GetMessagesResponse GetMessagesResponse) {
        this.GetMessagesResponse = GetMessagesResponse;
    }
}
