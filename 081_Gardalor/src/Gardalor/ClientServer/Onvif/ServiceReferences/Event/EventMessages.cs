using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;

// The messages and types of the ONVIF event contracts (Reference.cs: http://www.onvif.org/ver10/events/wsdl and
// WS-BaseNotification, http://docs.oasis-open.org/wsn/b-2) that EventPortService, the subscriptions and
// NotificationSendingClient use, with the members they set or read.
namespace Gardalor.ClientServer.Onvif.ServiceReferences.Event
{
    internal static class EventNs
    {
        public const string Wsdl = "http://www.onvif.org/ver10/events/wsdl";
        public const string Wsnt = "http://docs.oasis-open.org/wsn/b-2";
        public const string Wsa = "http://www.w3.org/2005/08/addressing";
        public const string Wstop = "http://docs.oasis-open.org/wsn/t-1";
        public const string Wsrf = "http://docs.oasis-open.org/wsrf/r-2";
    }

    [XmlType(Namespace = EventNs.Wsdl)]
    public class Capabilities { }

    [XmlType(Namespace = EventNs.Wstop)]
    public class ExtensibleDocumented { }

    [XmlType(Namespace = EventNs.Wsa)]
    public class EndpointReferenceType
    {
        [XmlElement(Order = 0)] public AttributedURIType Address { get; set; }
        /// <summary>The reference's parameters (wsa:ReferenceParameters), which a client echoes as headers (006 OnvifClient2).</summary>
        [XmlElement(Order = 1)] public ReferenceParametersType ReferenceParameters { get; set; }
    }

    [XmlType(Namespace = EventNs.Wsa)]
    public class ReferenceParametersType
    {
        [XmlAnyElement] public XmlElement[] Any { get; set; }
    }

    [XmlType(Namespace = EventNs.Wsa)]
    public class AttributedURIType
    {
        [XmlText(DataType = "anyURI")] public string Value { get; set; }
    }

    [XmlType(Namespace = EventNs.Wsnt)]
    public class TopicExpressionType
    {
        [XmlText, XmlAnyElement] public XmlNode[] Any { get; set; }
        [XmlAttribute(DataType = "anyURI")] public string Dialect { get; set; }
    }

    [XmlType(Namespace = EventNs.Wsnt)]
    public class NotificationMessageHolderType
    {
        [XmlElement(Order = 0)] public TopicExpressionType Topic { get; set; }
        /// <summary>Written as a wsnt:Message element holding this element.</summary>
        [XmlElement(Order = 1)] public XmlElement Message { get; set; }
    }

    [MessageContract(WrapperName = "CreatePullPointSubscription", WrapperNamespace = EventNs.Wsdl, IsWrapped = true)]
    internal class CreatePullPointSubscriptionRequest
    {
        [MessageBodyMember(Namespace = EventNs.Wsdl, Order = 0)] public string InitialTerminationTime;

        public CreatePullPointSubscriptionRequest() { }

        /// <summary>As 006's OnvifClient2 makes it: the filter, the policy and the extension (the contract holds no member
        /// for them; its caller gives none) and the subscription's initial termination time.</summary>
        public CreatePullPointSubscriptionRequest(object Filter, string InitialTerminationTime, object SubscriptionPolicy, XmlElement[] Any)
        {
            this.InitialTerminationTime = InitialTerminationTime;
        }
    }

    [MessageContract(WrapperName = "CreatePullPointSubscriptionResponse", WrapperNamespace = EventNs.Wsdl, IsWrapped = true)]
    internal class CreatePullPointSubscriptionResponse
    {
        [MessageBodyMember(Namespace = EventNs.Wsdl, Order = 0)] public EndpointReferenceType SubscriptionReference;
        [MessageBodyMember(Namespace = EventNs.Wsnt, Order = 1)] public System.DateTime CurrentTime;
        [MessageBodyMember(Namespace = EventNs.Wsnt, Order = 2)] public System.DateTime TerminationTime;
    }

    [MessageContract(WrapperName = "PullMessages", WrapperNamespace = EventNs.Wsdl, IsWrapped = true)]
    internal class PullMessagesRequest
    {
        [MessageBodyMember(Namespace = EventNs.Wsdl, Order = 0), XmlElement(DataType = "duration")] public string Timeout;
        [MessageBodyMember(Namespace = EventNs.Wsdl, Order = 1)] public int MessageLimit;

        public PullMessagesRequest() { }

        /// <summary>As 006's OnvifClient2 makes it (its extension elements: none, the contract holds no member for them).</summary>
        public PullMessagesRequest(string Timeout, int MessageLimit, XmlElement[] Any)
        {
            this.Timeout = Timeout;
            this.MessageLimit = MessageLimit;
        }
    }

    [MessageContract(WrapperName = "PullMessagesResponse", WrapperNamespace = EventNs.Wsdl, IsWrapped = true)]
    internal class PullMessagesResponse
    {
        [MessageBodyMember(Namespace = EventNs.Wsdl, Order = 0)] public System.DateTime CurrentTime;
        [MessageBodyMember(Namespace = EventNs.Wsdl, Order = 1)] public System.DateTime TerminationTime;
        [MessageBodyMember(Namespace = EventNs.Wsnt, Order = 2), XmlElement("NotificationMessage", Namespace = EventNs.Wsnt)] public NotificationMessageHolderType[] NotificationMessage;
    }

    [XmlType(Namespace = EventNs.Wsnt)]
    public class Subscribe
    {
        [XmlElement(Order = 0)] public EndpointReferenceType ConsumerReference { get; set; }
        [XmlElement(Order = 1)] public string InitialTerminationTime { get; set; }
    }

    [MessageContract(IsWrapped = false)]
    internal class SubscribeRequest
    {
        [MessageBodyMember(Namespace = EventNs.Wsnt, Order = 0)] public Subscribe Subscribe;
    }

    [XmlType(Namespace = EventNs.Wsnt)]
    public class SubscribeResponse
    {
        [XmlElement(Order = 0)] public EndpointReferenceType SubscriptionReference { get; set; }
        [XmlElement(Order = 1)] public System.DateTime CurrentTime { get; set; }
        [XmlIgnore] public bool CurrentTimeSpecified { get; set; }
        [XmlElement(Order = 2)] public System.DateTime TerminationTime { get; set; }
        [XmlIgnore] public bool TerminationTimeSpecified { get; set; }
    }

    [MessageContract(IsWrapped = false)]
    internal class SubscribeResponse1
    {
        [MessageBodyMember(Namespace = EventNs.Wsnt, Order = 0)] public SubscribeResponse SubscribeResponse;

        public SubscribeResponse1(SubscribeResponse SubscribeResponse)
        {
            this.SubscribeResponse = SubscribeResponse;
        }
    }

    [XmlType(Namespace = EventNs.Wsnt)]
    public class Renew
    {
        [XmlElement(Order = 0)] public string TerminationTime { get; set; }
    }

    [MessageContract(IsWrapped = false)]
    internal class RenewRequest
    {
        [MessageBodyMember(Namespace = EventNs.Wsnt, Order = 0)] public Renew Renew;
    }

    [XmlType(Namespace = EventNs.Wsnt)]
    public class RenewResponse
    {
        [XmlElement(Order = 0)] public System.DateTime TerminationTime { get; set; }
        [XmlElement(Order = 1)] public System.DateTime CurrentTime { get; set; }
        [XmlIgnore] public bool CurrentTimeSpecified { get; set; }
    }

    [MessageContract(IsWrapped = false)]
    internal class RenewResponse1
    {
        [MessageBodyMember(Namespace = EventNs.Wsnt, Order = 0)] public RenewResponse RenewResponse;

        public RenewResponse1(RenewResponse RenewResponse)
        {
            this.RenewResponse = RenewResponse;
        }
    }

    [XmlType(Namespace = EventNs.Wsnt)] public class Unsubscribe { }

    [MessageContract(IsWrapped = false)]
    internal class UnsubscribeRequest
    {
        [MessageBodyMember(Namespace = EventNs.Wsnt, Order = 0)] public Unsubscribe Unsubscribe;

        public UnsubscribeRequest() { }

        public UnsubscribeRequest(Unsubscribe Unsubscribe)
        {
            this.Unsubscribe = Unsubscribe;
        }
    }

    [XmlType(Namespace = EventNs.Wsnt)] public class UnsubscribeResponse { }

    [MessageContract(IsWrapped = false)]
    internal class UnsubscribeResponse1
    {
        [MessageBodyMember(Namespace = EventNs.Wsnt, Order = 0)] public UnsubscribeResponse UnsubscribeResponse;

        public UnsubscribeResponse1(UnsubscribeResponse UnsubscribeResponse)
        {
            this.UnsubscribeResponse = UnsubscribeResponse;
        }
    }

    [XmlType(Namespace = EventNs.Wsnt)]
    public class Notify
    {
        [XmlElement("NotificationMessage", Order = 0)] public NotificationMessageHolderType[] NotificationMessage { get; set; }
    }

    [MessageContract(IsWrapped = false)]
    internal class Notify1
    {
        [MessageBodyMember(Namespace = EventNs.Wsnt, Order = 0)] public Notify Notify;

        public Notify1()
        {
        }

        public Notify1(Notify Notify)
        {
            this.Notify = Notify;
        }
    }

    // Messages and types of operations the services refuse or do not offer.
    [MessageContract(WrapperName = "GetEventProperties", WrapperNamespace = EventNs.Wsdl, IsWrapped = true)] internal class GetEventPropertiesRequest { }
    [MessageContract(WrapperName = "GetEventPropertiesResponse", WrapperNamespace = EventNs.Wsdl, IsWrapped = true)] internal class GetEventPropertiesResponse { }
    [MessageContract(WrapperName = "Seek", WrapperNamespace = EventNs.Wsdl, IsWrapped = true)] internal class SeekRequest { }
    [MessageContract(WrapperName = "SeekResponse", WrapperNamespace = EventNs.Wsdl, IsWrapped = true)] internal class SeekResponse { }
    [MessageContract(WrapperName = "GetCurrentMessage", WrapperNamespace = EventNs.Wsnt, IsWrapped = true)] internal class GetCurrentMessageRequest { }
    [MessageContract(WrapperName = "GetCurrentMessageResponse", WrapperNamespace = EventNs.Wsnt, IsWrapped = true)] internal class GetCurrentMessageResponse1 { }
    [MessageContract(WrapperName = "CreatePullPoint", WrapperNamespace = EventNs.Wsnt, IsWrapped = true)] internal class CreatePullPointRequest { }
    [MessageContract(WrapperName = "CreatePullPointResponse", WrapperNamespace = EventNs.Wsnt, IsWrapped = true)] internal class CreatePullPointResponse1 { }
    [MessageContract(WrapperName = "GetMessages", WrapperNamespace = EventNs.Wsnt, IsWrapped = true)] internal class GetMessagesRequest { }
    [MessageContract(WrapperName = "GetMessagesResponse", WrapperNamespace = EventNs.Wsnt, IsWrapped = true)] internal class GetMessagesResponse1 { }
    [MessageContract(WrapperName = "DestroyPullPoint", WrapperNamespace = EventNs.Wsnt, IsWrapped = true)] internal class DestroyPullPointRequest { }
    [MessageContract(WrapperName = "DestroyPullPointResponse", WrapperNamespace = EventNs.Wsnt, IsWrapped = true)] internal class DestroyPullPointResponse1 { }
    [MessageContract(WrapperName = "PauseSubscription", WrapperNamespace = EventNs.Wsnt, IsWrapped = true)] internal class PauseSubscriptionRequest { }
    [XmlType(Namespace = EventNs.Wsnt)] public class PauseSubscriptionResponse { }
    [XmlType(Namespace = EventNs.Wsnt)] public class ResumeSubscription { }
    [XmlType(Namespace = EventNs.Wsnt)] public class ResumeSubscriptionResponse { }
}

// The faults the event contracts declare (FaultContract); the pull point raises UnableToGetMessagesFault.
namespace Gardalor.ClientServer.Onvif.ServiceReferences.Event.docs.oasisopen.org.wsrf.r2
{
    [XmlType(Namespace = EventNs.Wsrf)] public class ResourceUnknownFaultType { }
}

namespace Gardalor.ClientServer.Onvif.ServiceReferences.Event.docs.oasisopen.org.wsn.b2
{
    [XmlType(Namespace = EventNs.Wsnt)] public class SubscribeCreationFailedFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class InvalidFilterFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class UnacceptableInitialTerminationTimeFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class UnacceptableTerminationTimeFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class InvalidMessageContentExpressionFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class NotifyMessageNotSupportedFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class TopicExpressionDialectUnknownFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class InvalidTopicExpressionFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class TopicNotSupportedFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class InvalidProducerPropertiesExpressionFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class UnsupportedPolicyRequestFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class UnrecognizedPolicyRequestFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class UnableToCreatePullPointFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class UnableToGetMessagesFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class UnableToDestroyPullPointFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class UnableToDestroySubscriptionFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class MultipleTopicsSpecifiedFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class NoCurrentMessageOnTopicFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class PauseFailedFaultType { }
    [XmlType(Namespace = EventNs.Wsnt)] public class ResumeFailedFaultType { }
}

namespace Gardalor.ClientServer.Onvif.ServiceReferences.Event.www.onvif.org.ver10.events.wsdl
{
    [XmlType(Namespace = EventNs.Wsdl)] public class PullMessagesFaultResponse { }
}
