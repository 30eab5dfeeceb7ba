[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", ConfigurationName="Events.EventPortType")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface IEventPortService {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/EventPortType/GetServiceCapabilitiesRequ" +
        "est", ReplyAction="http://www.onvif.org/ver10/events/wsdl/EventPortType/GetServiceCapabilitiesResp" +
        "onse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    GetServiceCapabilitiesResponse GetServiceCapabilities(GetServiceCapabilitiesRequest request);
    
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.TopicExpressionDialectUnknownFaultType), Action="http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionReq" +
        "uest", Name="TopicExpressionDialectUnknownFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.InvalidTopicExpressionFaultType), Action="http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionReq" +
        "uest", Name="InvalidTopicExpressionFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.ResourceUnknownFaultType), Action="http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionReq" +
        "uest", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionReq" +
        "uest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionRes" +
        "ponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.InvalidFilterFaultType), Action="http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionReq" +
        "uest", Name="InvalidFilterFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.TopicNotSupportedFaultType), Action="http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionReq" +
        "uest", Name="TopicNotSupportedFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.UnacceptableInitialTerminationTimeFaultType), Action="http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionReq" +
        "uest", Name="UnacceptableInitialTerminationTimeFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.SubscribeCreationFailedFaultType), Action="http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionReq" +
        "uest", Name="SubscribeCreationFailedFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.NotifyMessageNotSupportedFaultType), Action="http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionReq" +
        "uest", Name="NotifyMessageNotSupportedFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.InvalidProducerPropertiesExpressionFaultType), Action="http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionReq" +
        "uest", Name="InvalidProducerPropertiesExpressionFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.InvalidMessageContentExpressionFaultType), Action="http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionReq" +
        "uest", Name="InvalidMessageContentExpressionFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.UnsupportedPolicyRequestFaultType), Action="http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionReq" +
        "uest", Name="UnsupportedPolicyRequestFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.UnrecognizedPolicyRequestFaultType), Action="http://www.onvif.org/ver10/events/wsdl/EventPortType/CreatePullPointSubscriptionReq" +
        "uest", Name="UnrecognizedPolicyRequestFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    CreatePullPointSubscriptionResponse CreatePullPointSubscription(CreatePullPointSubscriptionRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/EventPortType/GetEventPropertiesReq" +
        "uest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/EventPortType/GetEventPropertiesRes" +
        "ponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    MideDor.OnvifEvents.GetEventPropertiesResponse GetEventProperties(MideDor.OnvifEvents.GetEventPropertiesRequest request);
}
