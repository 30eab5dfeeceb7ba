[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class SubscribeMessage {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("Subscribe")]
    public MideDor.OnvifEvents.Subscribe Subscribe;
    
    public SubscribeMessage() {
    }
    
    public SubscribeMessage(MideDor.OnvifEvents.Subscribe Subscribe) {
        this.Subscribe = Subscribe;
    }
}
