[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class DestroyPullPointResponseMessage {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("DestroyPullPointResponse")]
    public MideDor.OnvifEvents.DestroyPullPointResponse DestroyPullPointResponse;
    
    public DestroyPullPointResponseMessage() {
    }
    
    public DestroyPullPointResponseMessage(MideDor.OnvifEvents.DestroyPullPointResponse DestroyPullPointResponse) {
        this.DestroyPullPointResponse = DestroyPullPointResponse;
    }
}
