[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class _zn6Lo6OptCJAJ9nx0aDOxdUFtyI {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("GetMessages")]
    public MideDor.OnvifEvents.GetMessages GetMessages;
    
    public _zn6Lo6OptCJAJ9nx0aDOxdUFtyI() {
    }
    
    public _zn6Lo6OptCJAJ9nx0aDOxdUFtyI(MideDor.OnvifEvents.GetMessages GetMessages) {
        this.GetMessages = GetMessages;
    }
}
