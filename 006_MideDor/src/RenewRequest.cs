[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class RenewRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("Renew")]
    public MideDor.OnvifEvents.Renew Renew;
    
    public RenewRequest() {
    }
    
    public RenewRequest(MideDor.OnvifEvents.Renew Renew) {
        this.Renew = Renew;
    }
}
