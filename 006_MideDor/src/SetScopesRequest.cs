[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(WrapperName="SetScopes", WrapperNamespace="http://www.onvif.org/ver10/device/wsdl", IsWrapped=true)]
public class SetScopesRequest {
    
    [System.Xml.Serialization.XmlElementAttribute("Scopes", DataType="anyURI")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
    public string[] Scopes;
    
    public SetScopesRequest() {
    }
    
    public SetScopesRequest(string[] Scopes) {
        this.Scopes = Scopes;
    }
}
