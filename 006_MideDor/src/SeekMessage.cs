[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(WrapperName="Seek", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
public class SeekMessage {
    
    [System.Xml.Serialization.XmlElementAttribute("UtcTime")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
    public System.DateTime UtcTime;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=1)]
    [System.Xml.Serialization.XmlElementAttribute("Reverse")]
    public bool Reverse;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
    [System.Xml.Serialization.XmlAnyElementAttribute()]
    public System.Xml.XmlElement[] Any;
    
    public SeekMessage() {
    }
    
    public SeekMessage(System.DateTime UtcTime, bool Reverse, System.Xml.XmlElement[] Any) {
        this.UtcTime = UtcTime;
        this.Reverse = Reverse;
        this.Any = Any;
    }
}
