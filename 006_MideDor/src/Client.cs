#pragma warning disable 1591

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetReplayUri", WrapperNamespace="http://www.onvif.org/ver10/replay/wsdl", IsWrapped=true)]
public class GetReplayUriRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/replay/wsdl", Order=0, Name="StreamSetup")]
    public MideDor.OnvifReplay.StreamSetup StreamSetup;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/replay/wsdl", Order=1, Name="RecordingToken")]
    public string RecordingToken;
    
    public GetReplayUriRequest() {
    }
    
    public GetReplayUriRequest(MideDor.OnvifReplay.StreamSetup StreamSetup, string RecordingToken) {
        this.StreamSetup = StreamSetup;
        this.RecordingToken = RecordingToken;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetReplayUriResponse", WrapperNamespace="http://www.onvif.org/ver10/replay/wsdl", IsWrapped=true)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class GetReplayUriResponse {
    
    [System.Xml.Serialization.XmlElementAttribute("Uri", DataType="anyURI")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/replay/wsdl", Order=0, Name="Uri")]
    public string Uri;
    
    public GetReplayUriResponse() {
    }
    
    public GetReplayUriResponse(string Uri) {
        this.Uri = Uri;
    }
}
#pragma warning restore 1591
