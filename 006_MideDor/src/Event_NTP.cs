[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/wsn/bw-2", ConfigurationName="Events.PullPoint")]
public interface IPullPoint {
    
    // CODEGEN: Generating message contract since the wrapper element name (GetMessagesRequest) of message GetMessagesRequest does not match the default value (GetMessages)
    [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/wsn/bw-2/PullPoint/GetMessagesRequest", ReplyAction="*")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.ResourceUnknownFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PullPoint/GetMessagesRequest", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.UnableToGetMessagesFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PullPoint/GetMessagesRequest", Name="UnableToGetMessagesFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    GetMessagesResponseMessage GetMessages(GetMessagesRequest request);
    
    // CODEGEN: Generating message contract since the wrapper element name (DestroyPullPointRequest) of message DestroyPullPointRequest does not match the default value (DestroyPullPoint)
    [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/wsn/bw-2/PullPoint/DestroyPullPointRequest", ReplyAction="*")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.ResourceUnknownFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PullPoint/DestroyPullPointRequest", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.UnableToDestroyPullPointFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PullPoint/DestroyPullPointRequest", Name="UnableToDestroyPullPointFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    DestroyPullPointResponseMessage DestroyPullPoint(DestroyPullPointRequest request);
    
    // CODEGEN: Generating message contract since the operation Notify is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/wsn/bw-2/PullPoint/Notify")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    void Notify(NotifyMessage request);
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", ConfigurationName="Events.PullPointSubscription")]
public interface IPullPointSubscription {
    
    // CODEGEN: Generating message contract since the wrapper element name (PullMessagesRequest) of message PullMessagesRequest does not match the default value (PullMessages)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessagesRequest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessagesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.PullMessagesFaultResponse), Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessages/Fault/PullMessagesF" +
        "aultResponse", Name="PullMessagesFaultResponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    PullMessagesResponseMessage PullMessages(PullMessagesRequest request);
    
    // CODEGEN: Generating message contract since the wrapper element name (SeekRequest) of message SeekRequest does not match the default value (Seek)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SeekRequest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SeekResponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    SeekResponse Seek(SeekMessage request);
    
    // CODEGEN: Generating message contract since the wrapper element name (SetSynchronizationPointRequest) of message SetSynchronizationPointRequest does not match the default value (SetSynchronizationPoint)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SetSynchronizationPointRe" +
        "quest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SetSynchronizationPo" +
        "intResponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    SetSynchronizationPointResponse SetSynchronizationPoint(SetSynchronizationPointRequest request);
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/wsn/bw-2", ConfigurationName="Events.CreatePullPoint")]
public interface ICreatePullPoint {
    
    // CODEGEN: Generating message contract since the wrapper element name (CreatePullPointRequest) of message CreatePullPointRequest does not match the default value (CreatePullPoint)
    [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/wsn/bw-2/CreatePullPoint/CreatePullPointRequest", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.UnableToCreatePullPointFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/CreatePullPoint/CreatePullPointRequest", Name="UnableToCreatePullPointFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    CreatePullPointResponseMessage CreatePullPoint(CreatePullPointRequest request);
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/wsn/bw-2", ConfigurationName="Events.NotificationConsumer")]
public interface INotificationConsumer {
    
    // CODEGEN: Generating message contract since the operation Notify is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/wsn/bw-2/NotificationConsumer/Notify")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    void Notify(NotifyMessage request);
}
