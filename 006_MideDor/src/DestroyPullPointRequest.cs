[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class DestroyPullPointRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("DestroyPullPoint")]
    public MideDor.OnvifEvents.DestroyPullPoint DestroyPullPoint;
    
    public DestroyPullPointRequest() {
    }
    
    public DestroyPullPointRequest(MideDor.OnvifEvents.DestroyPullPoint DestroyPullPoint) {
        this.DestroyPullPoint = DestroyPullPoint;
    }
}
