[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/wsn/bw-2", ConfigurationName="Events.PausableSubscriptionManager")]
public interface IPausableSubscriptionManager {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/wsn/bw-2/PausableSubscriptionManager/RenewRequest", ReplyAction="*")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.ResourceUnknownFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PausableSubscriptionManager/RenewRequest", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.UnacceptableTerminationTimeFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PausableSubscriptionManager/RenewRequest", Name="UnacceptableTerminationTimeFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    RenewResponse Renew(RenewRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/wsn/bw-2/PausableSubscriptionManager/UnsubscribeRequest", ReplyAction="*")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.ResourceUnknownFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PausableSubscriptionManager/UnsubscribeRequest", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.UnableToDestroySubscriptionFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PausableSubscriptionManager/UnsubscribeRequest", Name="UnableToDestroySubscriptionFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    UnsubscribeResponse Unsubscribe(UnsubscribeRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/wsn/bw-2/PausableSubscriptionManager/PauseSubscriptionRequest", ReplyAction="*")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.ResourceUnknownFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PausableSubscriptionManager/PauseSubscriptionRequest", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.PauseFailedFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PausableSubscriptionManager/PauseSubscriptionRequest", Name="PauseFailedFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    PauseSubscriptionResponse PauseSubscription(PauseSubscriptionRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/wsn/bw-2/PausableSubscriptionManager/ResumeSubscriptionRequest", ReplyAction="*")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.ResourceUnknownFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PausableSubscriptionManager/ResumeSubscriptionRequest", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.ResumeFailedFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PausableSubscriptionManager/ResumeSubscriptionRequest", Name="ResumeFailedFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    ResumeSubscriptionResponse ResumeSubscription(ResumeSubscriptionRequest request);
}
