using System;
using System.ServiceModel;
using System.Xml.Serialization;

namespace MideDor.OnvifEvents {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", ConfigurationName="Events.PullPointSubscription")]
    public interface IPullPointSubscription {
        
        [OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessagesRequest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessagesResponse")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        [FaultContractAttribute(typeof(MideDor.OnvifEvents.PullMessagesFaultResponse), Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/PullMessages/Fault/PullMessagesF" +
            "aultResponse", Name="PullMessagesFaultResponse")]
        PullMessagesResponseMessage PullMessages(PullMessagesRequest request);
        
        [OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SeekRequest", ReplyAction="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SeekResponse")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        SeekResponse Seek(SeekMessage request);
        
        [OperationContractAttribute(Action="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SetSynchronizationPointRequ" +
            "est", ReplyAction="http://www.onvif.org/ver10/events/wsdl/PullPointSubscription/SetSynchronizationPointResp" +
            "onse")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        SetSynchronizationPointResponseMessage SetSynchronizationPoint(SetSynchronizationPointMessage request);
    }
}
