[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class _5ezoUMLD7o9CVRAxsjBJrLIxT2Y {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("Notify")]
    public MideDor.OnvifEvents.Notify Notify;
    
    public _5ezoUMLD7o9CVRAxsjBJrLIxT2Y() {
    }
    
    public _5ezoUMLD7o9CVRAxsjBJrLIxT2Y(MideDor.OnvifEvents.Notify Notify) {
        this.Notify = Notify;
    }
}
