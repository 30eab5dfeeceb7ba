[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(WrapperName="PullMessagesResponse", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
public class PullMessagesResponseMessage {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("CurrentTime")]
    public System.DateTime CurrentTime;
    
    [System.Xml.Serialization.XmlElementAttribute("TerminationTime")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=1)]
    public System.DateTime TerminationTime;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=2)]
    [System.Xml.Serialization.XmlElementAttribute("NotificationMessage", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    public MideDor.OnvifEvents.NotificationMessageHolderType[] NotificationMessage;
    
    public PullMessagesResponseMessage() {
    }
    
    public PullMessagesResponseMessage(System.DateTime CurrentTime, System.DateTime TerminationTime, MideDor.OnvifEvents.NotificationMessageHolderType[] NotificationMessage) {
        this.CurrentTime = CurrentTime;
        this.TerminationTime = TerminationTime;
        this.NotificationMessage = NotificationMessage;
    }
}
