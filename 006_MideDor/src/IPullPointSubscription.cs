/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", ConfigurationName="Events.PullPointSubscription")]
public interface IPullPointSubscription {
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessagesRequest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessagesResponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.PullMessagesFaultResponse), Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessages/Fault/PullMessagesFaultResponse", Name="PullMessagesFaultResponse")]
    PullMessagesResponseMessage PullMessages(PullMessagesRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SeekRequest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SeekResponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    SeekResponseMessage Seek(SeekRequest request);
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SetSynchronizationPointRequest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SetSynchronizationPointResponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    SetSynchronizationPointResponseMessage SetSynchronizationPoint(SetSynchronizationPointRequest request);
}
