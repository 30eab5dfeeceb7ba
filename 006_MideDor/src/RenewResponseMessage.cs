[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class RenewResponseMessage {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("RenewResponse")]
    public MideDor.OnvifEvents.RenewResponse RenewResponse;
    
    public RenewResponseMessage() {
    }
    
    public RenewResponseMessage(MideDor.OnvifEvents.RenewResponse RenewResponse) {
        this.RenewResponse = RenewResponse;
    }
}
