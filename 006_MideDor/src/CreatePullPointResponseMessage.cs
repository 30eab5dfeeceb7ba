[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
public class CreatePullPointResponseMessage {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("CreatePullPointResponse")]
    public MideDor.OnvifEvents.CreatePullPointResponse CreatePullPointResponse;
    
    public CreatePullPointResponseMessage() {
    }
    
    public CreatePullPointResponseMessage(MideDor.OnvifEvents.CreatePullPointResponse CreatePullPointResponse) {
        this.CreatePullPointResponse = CreatePullPointResponse;
    }
}
