[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class CreatePullPointRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("CreatePullPoint")]
    public global::CreatePullPoint CreatePullPoint;
    
    public CreatePullPointRequest() {
    }
    
    public CreatePullPointRequest(global::CreatePullPoint CreatePullPoint) {
        this.CreatePullPoint = CreatePullPoint;
    }
}
