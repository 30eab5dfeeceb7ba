[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class SubscribeResponseMessage {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("SubscribeResponse")]
    public MideDor.OnvifEvents.SubscribeResponse SubscribeResponse;
    
    public SubscribeResponseMessage() {
    }
    
    public SubscribeResponseMessage(MideDor.OnvifEvents.SubscribeResponse SubscribeResponse) {
        this.SubscribeResponse = SubscribeResponse;
    }
}
