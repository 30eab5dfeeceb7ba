using System;
using System.ServiceModel;
using System.Xml.Serialization;


/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetReplayUri", WrapperNamespace="http://www.onvif.org/ver10/replay/wsdl", IsWrapped=true)]
public class GetReplayUriRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/replay/wsdl", Order=0, Name="StreamSetup")]
    public MideDor.OnvifReplay.StreamSetup StreamSetup;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/replay/wsdl", Order=1, Name="RecordingToken")]
    public string RecordingToken;
    
    public GetReplayUriRequest() {
    }
    
    public GetReplayUriRequest(MideDor.OnvifReplay.StreamSetup streamSetup, string recordingToken) {
        this.StreamSetup = streamSetup;
        this.RecordingToken = recordingToken;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetReplayUriResponse", WrapperNamespace="http://www.onvif.org/ver10/replay/wsdl", IsWrapped=true)]
public class GetReplayUriResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/replay/wsdl", Order=0, Name="Uri")]
    [System.Xml.Serialization.XmlElementAttribute("Uri", DataType="anyURI")]
    public string Uri;
    
    public GetReplayUriResponse() {
    }
    
    public GetReplayUriResponse(string uri) {
        this.Uri = uri;
    }
}
