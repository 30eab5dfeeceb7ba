using System;
using System.ServiceModel;
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", ConfigurationName="Events.PullPointSubscription")]
public interface IPullPointSubscriptionService
{
    
    // CODEGEN: Generating message contract since the operation PullMessages is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessagesRequest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessagesResponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.PullMessagesFaultResponse), Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessages/Fault/PullMessagesFaultResponse", Name="PullMessagesFaultResponse")]
    PullMessagesResponse PullMessages(PullMessagesRequest request);
    
    // CODEGEN: Generating message contract since the operation Seek is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SeekRequest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SeekResponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    SeekResponse Seek(SeekRequest request);
    
    // CODEGEN: Generating message contract since the operation SetSynchronizationPoint is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SetSynchronizationPointRequest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SetSynchronizationPointResponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    SetSynchronizationPointResponse SetSynchronizationPoint(SetSynchronizationPointRequest request);
}
