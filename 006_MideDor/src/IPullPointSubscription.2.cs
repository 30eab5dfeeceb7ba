[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", ConfigurationName="Events.PullPointSubscription")]
public interface IPullPointSubscription
{

    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessagesRequest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessagesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.PullMessagesFaultResponse), Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessages/Fault/PullMessagesFaultResponse", Name="PullMessagesFaultResponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    PullMessagesResponse PullMessages(PullMessagesRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SeekRequest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SeekResponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    SeekResponse Seek(SeekRequest request);
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SetSynchronizationPointRequest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SetSynchronizationPointResponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    SetSynchronizationPointResponse SetSynchronizationPoint(SetSynchronizationPointRequest request);
}
