using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

// The ONVIF event service contract (EventPortType) and the messages and WS-BaseNotification types that Reference.cs and
// EventsCoreService.cs name and no file of this folder holds (with the members EventsSubscriber, PullPointSubscription and
// EventNotification set or read).
namespace ParsecPlugin.Onvif.EventsCoreService
{
    internal static class EventsNs
    {
        public const string Wsdl = "http://www.onvif.org/ver10/events/wsdl";
        public const string Wsnt = "http://docs.oasis-open.org/wsn/b-2";
        public const string Wsa = "http://www.w3.org/2005/08/addressing";
        public const string Wstop = "http://docs.oasis-open.org/wsn/t-1";
        public const string Wsrf = "http://docs.oasis-open.org/wsrf/r-2";
    }

    [ServiceContract(Namespace = EventsNs.Wsdl, ConfigurationName = "Onvif.EventsCoreService.EventPortType")]
    public interface EventPortType
    {
        [OperationContract(Action = EventsNs.Wsdl + "/EventPortType/GetServiceCapabilitiesRequest", ReplyAction = EventsNs.Wsdl + "/EventPortType/GetServiceCapabilitiesResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        [return: MessageParameter(Name = "Capabilities")]
        Capabilities GetServiceCapabilities();

        [OperationContract(Action = EventsNs.Wsdl + "/EventPortType/GetServiceCapabilitiesRequest", ReplyAction = EventsNs.Wsdl + "/EventPortType/GetServiceCapabilitiesResponse")]
        [return: MessageParameter(Name = "Capabilities")]
        Task<Capabilities> GetServiceCapabilitiesAsync();

        [OperationContract(Action = EventsNs.Wsdl + "/EventPortType/CreatePullPointSubscriptionRequest", ReplyAction = EventsNs.Wsdl + "/EventPortType/CreatePullPointSubscriptionResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        CreatePullPointSubscriptionResponse CreatePullPointSubscription(CreatePullPointSubscriptionRequest request);

        [OperationContract(Action = EventsNs.Wsdl + "/EventPortType/CreatePullPointSubscriptionRequest", ReplyAction = EventsNs.Wsdl + "/EventPortType/CreatePullPointSubscriptionResponse")]
        Task<CreatePullPointSubscriptionResponse> CreatePullPointSubscriptionAsync(CreatePullPointSubscriptionRequest request);

        [OperationContract(Action = EventsNs.Wsdl + "/EventPortType/GetEventPropertiesRequest", ReplyAction = EventsNs.Wsdl + "/EventPortType/GetEventPropertiesResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetEventPropertiesResponse GetEventProperties(GetEventPropertiesRequest request);

        [OperationContract(Action = EventsNs.Wsdl + "/EventPortType/GetEventPropertiesRequest", ReplyAction = EventsNs.Wsdl + "/EventPortType/GetEventPropertiesResponse")]
        Task<GetEventPropertiesResponse> GetEventPropertiesAsync(GetEventPropertiesRequest request);

        [OperationContract(Action = EventsNs.Wsdl + "/EventPortType/AddEventBrokerRequest", ReplyAction = EventsNs.Wsdl + "/EventPortType/AddEventBrokerResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        void AddEventBroker(EventBrokerConfig EventBroker);

        [OperationContract(Action = EventsNs.Wsdl + "/EventPortType/AddEventBrokerRequest", ReplyAction = EventsNs.Wsdl + "/EventPortType/AddEventBrokerResponse")]
        Task AddEventBrokerAsync(EventBrokerConfig EventBroker);

        [OperationContract(Action = EventsNs.Wsdl + "/EventPortType/DeleteEventBrokerRequest", ReplyAction = EventsNs.Wsdl + "/EventPortType/DeleteEventBrokerResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        DeleteEventBrokerResponse DeleteEventBroker(DeleteEventBrokerRequest request);

        [OperationContract(Action = EventsNs.Wsdl + "/EventPortType/DeleteEventBrokerRequest", ReplyAction = EventsNs.Wsdl + "/EventPortType/DeleteEventBrokerResponse")]
        Task<DeleteEventBrokerResponse> DeleteEventBrokerAsync(DeleteEventBrokerRequest request);

        [OperationContract(Action = EventsNs.Wsdl + "/EventPortType/GetEventBrokersRequest", ReplyAction = EventsNs.Wsdl + "/EventPortType/GetEventBrokersResponse")]
        [XmlSerializerFormat(SupportFaults = true)]
        GetEventBrokersResponse GetEventBrokers(GetEventBrokersRequest request);

        [OperationContract(Action = EventsNs.Wsdl + "/EventPortType/GetEventBrokersRequest", ReplyAction = EventsNs.Wsdl + "/EventPortType/GetEventBrokersResponse")]
        Task<GetEventBrokersResponse> GetEventBrokersAsync(GetEventBrokersRequest request);
    }

    [XmlType(Namespace = EventsNs.Wsdl)]
    public class Capabilities { }

    [XmlType(Namespace = EventsNs.Wstop)]
    public class TopicSetType
    {
        [XmlAnyElement] public XmlElement[] Any { get; set; }
    }

    [XmlType(Namespace = EventsNs.Wsnt)]
    public class FilterType
    {
        [XmlAnyElement] public XmlElement[] Any { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = EventsNs.Wsdl)]
    public class CreatePullPointSubscriptionSubscriptionPolicy
    {
        [XmlAnyElement] public XmlElement[] Any { get; set; }
    }

    [XmlType(Namespace = EventsNs.Wsa)]
    public class EndpointReferenceType
    {
        [XmlElement(Order = 0)] public AttributedURIType Address { get; set; }
    }

    [XmlType(Namespace = EventsNs.Wsa)]
    public class AttributedURIType
    {
        [XmlText(DataType = "anyURI")] public string Value { get; set; }
    }

    [XmlType(Namespace = EventsNs.Wsnt)]
    public class TopicExpressionType
    {
        [XmlText, XmlAnyElement] public XmlNode[] Any { get; set; }
        [XmlAttribute(DataType = "anyURI")] public string Dialect { get; set; }
    }

    [XmlType(Namespace = EventsNs.Wsnt)]
    public class NotificationMessageHolderType
    {
        [XmlElement(Order = 0)] public EndpointReferenceType SubscriptionReference { get; set; }
        [XmlElement(Order = 1)] public TopicExpressionType Topic { get; set; }
        [XmlElement(Order = 2)] public EndpointReferenceType ProducerReference { get; set; }
        /// <summary>The element the wsnt:Message element holds (tt:Message).</summary>
        [XmlElement("Message", Order = 3)] public NotificationMessageHolderTypeMessage MessageHolder { get; set; }

        [XmlIgnore] public XmlElement Message => MessageHolder?.Any;
    }

    [XmlType(AnonymousType = true, Namespace = EventsNs.Wsnt)]
    public class NotificationMessageHolderTypeMessage
    {
        [XmlAnyElement] public XmlElement Any { get; set; }
    }

    [MessageContract(WrapperName = "CreatePullPointSubscription", WrapperNamespace = EventsNs.Wsdl, IsWrapped = true)]
    public class CreatePullPointSubscriptionRequest
    {
        [MessageBodyMember(Namespace = EventsNs.Wsdl, Order = 0)] public FilterType Filter;
        [MessageBodyMember(Namespace = EventsNs.Wsdl, Order = 1)] public string InitialTerminationTime;
        [MessageBodyMember(Namespace = EventsNs.Wsdl, Order = 2)] public CreatePullPointSubscriptionSubscriptionPolicy SubscriptionPolicy;
        [MessageBodyMember(Namespace = "", Order = 3), XmlAnyElement] public XmlElement[] Any;
    }

    [MessageContract(WrapperName = "CreatePullPointSubscriptionResponse", WrapperNamespace = EventsNs.Wsdl, IsWrapped = true)]
    public class CreatePullPointSubscriptionResponse
    {
        [MessageBodyMember(Namespace = EventsNs.Wsdl, Order = 0)] public EndpointReferenceType SubscriptionReference;
        [MessageBodyMember(Namespace = EventsNs.Wsnt, Order = 1)] public System.DateTime CurrentTime;
        [MessageBodyMember(Namespace = EventsNs.Wsnt, Order = 2)] public System.DateTime? TerminationTime;
        [MessageBodyMember(Namespace = "", Order = 3), XmlAnyElement] public XmlElement[] Any;
    }

    [MessageContract(WrapperName = "GetEventProperties", WrapperNamespace = EventsNs.Wsdl, IsWrapped = true)]
    public class GetEventPropertiesRequest { }

    [MessageContract(WrapperName = "DeleteEventBroker", WrapperNamespace = EventsNs.Wsdl, IsWrapped = true)]
    public class DeleteEventBrokerRequest
    {
        [MessageBodyMember(Namespace = EventsNs.Wsdl, Order = 0), XmlElement(DataType = "anyURI")] public string Address;
    }

    [MessageContract(WrapperName = "DeleteEventBrokerResponse", WrapperNamespace = EventsNs.Wsdl, IsWrapped = true)]
    public class DeleteEventBrokerResponse { }

    [XmlType(Namespace = EventsNs.Wsnt)] public class Unsubscribe { }

    [XmlType(Namespace = EventsNs.Wsnt)] public class UnsubscribeResponse { }

    [XmlType(Namespace = EventsNs.Wsnt)] public class Renew { [XmlElement(Order = 0)] public string TerminationTime { get; set; } }

    [XmlType(Namespace = EventsNs.Wsnt)] public class RenewResponse { [XmlElement(Order = 0)] public System.DateTime TerminationTime { get; set; } }

    [MessageContract(IsWrapped = false)]
    public class RenewRequest { [MessageBodyMember(Namespace = EventsNs.Wsnt, Order = 0)] public Renew Renew; }

    [MessageContract(IsWrapped = false)]
    public class RenewResponse1 { [MessageBodyMember(Namespace = EventsNs.Wsnt, Order = 0)] public RenewResponse RenewResponse; }

    [XmlType(Namespace = EventsNs.Wsnt)] public class PauseSubscription { }

    [XmlType(Namespace = EventsNs.Wsnt)] public class PauseSubscriptionResponse { }

    [XmlType(Namespace = EventsNs.Wsnt)] public class ResumeSubscription { }

    [XmlType(Namespace = EventsNs.Wsnt)] public class ResumeSubscriptionResponse { }

    [MessageContract(IsWrapped = false)]
    public class PauseSubscriptionRequest { [MessageBodyMember(Namespace = EventsNs.Wsnt, Order = 0)] public PauseSubscription PauseSubscription; }

    [MessageContract(IsWrapped = false)]
    public class PauseSubscriptionResponse1 { [MessageBodyMember(Namespace = EventsNs.Wsnt, Order = 0)] public PauseSubscriptionResponse PauseSubscriptionResponse; }

    [MessageContract(IsWrapped = false)]
    public class ResumeSubscriptionRequest { [MessageBodyMember(Namespace = EventsNs.Wsnt, Order = 0)] public ResumeSubscription ResumeSubscription; }

    [MessageContract(IsWrapped = false)]
    public class ResumeSubscriptionResponse1 { [MessageBodyMember(Namespace = EventsNs.Wsnt, Order = 0)] public ResumeSubscriptionResponse ResumeSubscriptionResponse; }

    [MessageContract(WrapperName = "GetMessages", WrapperNamespace = EventsNs.Wsnt, IsWrapped = true)]
    public class GetMessagesRequest { }

    [MessageContract(WrapperName = "GetMessagesResponse", WrapperNamespace = EventsNs.Wsnt, IsWrapped = true)]
    public class GetMessagesResponse1
    {
        [MessageBodyMember(Namespace = EventsNs.Wsnt, Order = 0), XmlElement("NotificationMessage")] public NotificationMessageHolderType[] NotificationMessage;
    }

    [MessageContract(WrapperName = "DestroyPullPoint", WrapperNamespace = EventsNs.Wsnt, IsWrapped = true)]
    public class DestroyPullPointRequest { }

    [MessageContract(WrapperName = "DestroyPullPointResponse", WrapperNamespace = EventsNs.Wsnt, IsWrapped = true)]
    public class DestroyPullPointResponse1 { }

    [MessageContract(IsWrapped = false)]
    public class Notify1 { [MessageBodyMember(Namespace = EventsNs.Wsnt, Order = 0)] public Notify Notify; }

    // Faults the contracts declare.
    [XmlType(Namespace = EventsNs.Wsrf)] public class ResourceUnknownFaultType { }
    [XmlType(Namespace = EventsNs.Wsnt)] public class UnableToDestroySubscriptionFaultType { }
    [XmlType(Namespace = EventsNs.Wsnt)] public class UnacceptableTerminationTimeFaultType { }
    [XmlType(Namespace = EventsNs.Wsnt)] public class PauseFailedFaultType { }
    [XmlType(Namespace = EventsNs.Wsnt)] public class ResumeFailedFaultType { }
    [XmlType(Namespace = EventsNs.Wsnt)] public class UnableToGetMessagesFaultType { }
    [XmlType(Namespace = EventsNs.Wsnt)] public class UnableToDestroyPullPointFaultType { }
    [XmlType(Namespace = EventsNs.Wsdl)] public class PullMessagesFaultResponse { }
}
