using System.CodeDom.Compiler;
using System.Net.Http;
using System.ServiceModel;

namespace CameraStreaming
{
    internal interface IEventSource : System.IDisposable
    {
        [System.Runtime.CompilerServices.SpecialName]
        public void AddHandler(System.EventHandler<NotificationEventArgs> handler);
        [System.Runtime.CompilerServices.SpecialName]
        public void RemoveHandler(System.EventHandler<NotificationEventArgs> handler);
    }

    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace = "http://docs.oasis-open.org/wsn/bw-2", ConfigurationName = "Events.SubscriptionManager")]
    public interface ISubscriptionManager
    {
        [FaultContractAttribute(typeof(MideDor.OnvifEvents.UnacceptableTerminationTimeFaultType), Action = "http://docs.oasis-open.org/wsn/bw-2/SubscriptionManager/RenewRequest", Name = "UnacceptableTerminationTimeFault", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
        [FaultContractAttribute(typeof(MideDor.OnvifEvents.ResourceUnknownFaultType), Action = "http://docs.oasis-open.org/wsn/bw-2/SubscriptionManager/RenewRequest", Name = "ResourceUnknownFault", Namespace = "http://docs.oasis-open.org/wsrf/r-2")]
        [OperationContractAttribute(Action = "http://docs.oasis-open.org/wsn/bw-2/SubscriptionManager/RenewRequest", ReplyAction = "*")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        RenewResponse Renew(RenewRequest request);
        [FaultContractAttribute(typeof(MideDor.OnvifEvents.ResourceUnknownFaultType), Action = "http://docs.oasis-open.org/wsn/bw-2/SubscriptionManager/UnsubscribeRequest", Name = "ResourceUnknownFault", Namespace = "http://docs.oasis-open.org/wsrf/r-2")]
        [FaultContractAttribute(typeof(MideDor.OnvifEvents.UnableToDestroySubscriptionFaultType), Action = "http://docs.oasis-open.org/wsn/bw-2/SubscriptionManager/UnsubscribeRequest", Name = "UnableToDestroySubscriptionFault", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
        [OperationContractAttribute(Action = "http://docs.oasis-open.org/wsn/bw-2/SubscriptionManager/UnsubscribeRequest", ReplyAction = "*")]
        [XmlSerializerFormatAttribute(SupportFaults = true)]
        UnsubscribeResponse Unsubscribe(UnsubscribeRequest request);
    }

    internal interface IKeyed : StreamHelpers.IIdentified
    {
        [System.Runtime.CompilerServices.SpecialName]
        public string GetKey();
    }
}
