[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class UnsubscribeResponseMessage {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("UnsubscribeResponse")]
    public MideDor.OnvifEvents.UnsubscribeResponse UnsubscribeResponse;
    
    public UnsubscribeResponseMessage() {
    }
    
    public UnsubscribeResponseMessage(MideDor.OnvifEvents.UnsubscribeResponse UnsubscribeResponse) {
        this.UnsubscribeResponse = UnsubscribeResponse;
    }
}
