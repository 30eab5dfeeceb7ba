using System.ServiceModel;
using System.Xml.Serialization;

// The ONVIF receiver contract (http://www.onvif.org/ver10/receiver/wsdl) that ReceiverPort implements, its messages
// and the receiver types it hands out, with the members OnvifProfileGenerator sets.
namespace Gardalor.ClientServer.Onvif.ServiceReferences.Receiver
{
    [ServiceContract(Namespace = ReceiverNs.Wsdl, Name = "ReceiverPort", ConfigurationName = "ReceiverPort")]
    internal interface IReceiverPort
    {
        [OperationContract(Action = ReceiverNs.Wsdl + "/GetServiceCapabilities"), XmlSerializerFormat]
        [return: MessageParameter(Name = "Capabilities")]
        Capabilities GetServiceCapabilities();

        [OperationContract(Action = ReceiverNs.Wsdl + "/GetReceivers"), XmlSerializerFormat]
        GetReceiversResponse GetReceivers(GetReceiversRequest request);

        [OperationContract(Action = ReceiverNs.Wsdl + "/GetReceiver"), XmlSerializerFormat]
        [return: MessageParameter(Name = "Receiver")]
        Receiver GetReceiver(string ReceiverToken);

        [OperationContract(Action = ReceiverNs.Wsdl + "/CreateReceiver"), XmlSerializerFormat]
        [return: MessageParameter(Name = "Receiver")]
        Receiver CreateReceiver(ReceiverConfiguration Configuration);

        [OperationContract(Action = ReceiverNs.Wsdl + "/DeleteReceiver"), XmlSerializerFormat]
        void DeleteReceiver(string ReceiverToken);

        [OperationContract(Action = ReceiverNs.Wsdl + "/ConfigureReceiver"), XmlSerializerFormat]
        void ConfigureReceiver(string ReceiverToken, ReceiverConfiguration Configuration);

        [OperationContract(Action = ReceiverNs.Wsdl + "/SetReceiverMode"), XmlSerializerFormat]
        void SetReceiverMode(string ReceiverToken, ReceiverMode Mode);

        [OperationContract(Action = ReceiverNs.Wsdl + "/GetReceiverState"), XmlSerializerFormat]
        [return: MessageParameter(Name = "ReceiverState")]
        ReceiverStateInformation GetReceiverState(string ReceiverToken);
    }

    internal static class ReceiverNs
    {
        public const string Wsdl = "http://www.onvif.org/ver10/receiver/wsdl";
        public const string Schema = "http://www.onvif.org/ver10/schema";
    }

    [MessageContract(WrapperName = "GetReceivers", WrapperNamespace = ReceiverNs.Wsdl, IsWrapped = true)]
    internal class GetReceiversRequest { }

    [MessageContract(WrapperName = "GetReceiversResponse", WrapperNamespace = ReceiverNs.Wsdl, IsWrapped = true)]
    internal class GetReceiversResponse
    {
        [MessageBodyMember(Namespace = ReceiverNs.Wsdl, Order = 0), XmlElement("Receivers")] public Receiver[] Receivers;

        public GetReceiversResponse(Receiver[] Receivers)
        {
            this.Receivers = Receivers;
        }
    }

    [XmlType(Namespace = ReceiverNs.Schema)]
    public class Receiver
    {
        [XmlElement(Order = 0)] public string Token { get; set; }
        [XmlElement(Order = 1)] public ReceiverConfiguration Configuration { get; set; }
    }

    [XmlType(Namespace = ReceiverNs.Schema)]
    public class ReceiverConfiguration
    {
        [XmlElement(Order = 0)] public ReceiverMode Mode { get; set; }
        [XmlElement(DataType = "anyURI", Order = 1)] public string MediaUri { get; set; }
        [XmlElement(Order = 2)] public Schema.StreamSetup StreamSetup { get; set; }
    }

    [XmlType(Namespace = ReceiverNs.Schema)]
    public enum ReceiverMode { AutoConnect, AlwaysConnect, NeverConnect, Unknown }

    [XmlType(Namespace = ReceiverNs.Schema)] public class ReceiverStateInformation { }
    [XmlType(Namespace = ReceiverNs.Wsdl)] public class Capabilities { }
}
