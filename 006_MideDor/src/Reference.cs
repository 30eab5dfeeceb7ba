using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.ServiceModel;


[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0"), 
 DebuggerStepThroughAttribute(), 
 MessageContractAttribute(WrapperName="CreatePullPointSubscription", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
public class CreatePullPointSubscriptionRequest {
    
    [XmlElementAttribute("Filter")]
    [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
    public MideDor.OnvifEvents.FilterType Filter;
    
    [XmlElementAttribute(IsNullable=true)]
    [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=1)]
    public string InitialTerminationTime;
    
    [XmlElementAttribute("SubscriptionPolicy")]
    [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=2)]
    public MideDor.OnvifEvents.CreatePullPointSubscriptionSubscriptionPolicy SubscriptionPolicy;
    
    [XmlAnyElementAttribute()]
    [MessageBodyMemberAttribute(Namespace="", Order=3)]
    public System.Xml.XmlElement[] AnyElements;
    
    public CreatePullPointSubscriptionRequest() {
    }
    
    public CreatePullPointSubscriptionRequest(MideDor.OnvifEvents.FilterType Filter, string InitialTerminationTime, MideDor.OnvifEvents.CreatePullPointSubscriptionSubscriptionPolicy SubscriptionPolicy, System.Xml.XmlElement[] AnyElements) {
        this.Filter = Filter;
        this.InitialTerminationTime = InitialTerminationTime;
        this.SubscriptionPolicy = SubscriptionPolicy;
        this.AnyElements = AnyElements;
    }
}

[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0"), 
 DebuggerStepThroughAttribute(), 
 MessageContractAttribute(WrapperName="CreatePullPointSubscriptionResponse", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
public class CreatePullPointSubscriptionResponse {
    
    [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
    [XmlElementAttribute("SubscriptionReference")]
    public MideDor.OnvifEvents.EndpointReferenceType SubscriptionReference;
    
    [XmlElementAttribute("CurrentTime")]
    [MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=1)]
    public System.DateTime CurrentTime;
    
    [XmlElementAttribute(IsNullable=true)]
    [MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=2)]
    public System.Nullable<System.DateTime> TerminationTime;
    
    [XmlAnyElementAttribute()]
    [MessageBodyMemberAttribute(Namespace="", Order=3)]
    public System.Xml.XmlElement[] AnyElements;
    
    public CreatePullPointSubscriptionResponse() {
    }
    
    public CreatePullPointSubscriptionResponse(MideDor.OnvifEvents.EndpointReferenceType SubscriptionReference, System.DateTime CurrentTime, System.Nullable<System.DateTime> TerminationTime, System.Xml.XmlElement[] AnyElements) {
        this.SubscriptionReference = SubscriptionReference;
        this.CurrentTime = CurrentTime;
        this.TerminationTime = TerminationTime;
        this.AnyElements = AnyElements;
    }
}

[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0"), 
 DebuggerStepThroughAttribute(), 
 MessageContractAttribute(WrapperName="PullMessages", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
public class PullMessagesRequest {
    
    [XmlElementAttribute(DataType="duration")]
    [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
    public string Timeout;
    
    [XmlElementAttribute("MessageLimit")]
    [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=1)]
    public int MessageLimit;
    
    [XmlAnyElementAttribute()]
    [MessageBodyMemberAttribute(Namespace="", Order=2)]
    public System.Xml.XmlElement[] AnyElements;
    
    public PullMessagesRequest() {
    }
    
    public PullMessagesRequest(string Timeout, int MessageLimit, System.Xml.XmlElement[] AnyElements) {
        this.Timeout = Timeout;
        this.MessageLimit = MessageLimit;
        this.AnyElements = AnyElements;
    }
}

[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0"), 
 DebuggerStepThroughAttribute(), 
 MessageContractAttribute(WrapperName="PullMessagesResponse", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
public class PullMessagesResponse {
    
    [XmlElementAttribute("CurrentTime")]
    [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
    public System.DateTime CurrentTime;
    
    [XmlElementAttribute("TerminationTime")]
    [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=1)]
    public System.DateTime TerminationTime;
    
    [XmlElementAttribute("NotificationMessage", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=2)]
    public MideDor.OnvifEvents.NotificationMessageHolderType[] NotificationMessages;
    
    public PullMessagesResponse() {
    }
    
    public PullMessagesResponse(System.DateTime CurrentTime, System.DateTime TerminationTime, MideDor.OnvifEvents.NotificationMessageHolderType[] NotificationMessages) {
        this.CurrentTime = CurrentTime;
        this.TerminationTime = TerminationTime;
        this.NotificationMessages = NotificationMessages;
    }
}

[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0"), 
 DebuggerStepThroughAttribute(), 
 MessageContractAttribute(WrapperName="Seek", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
public class SeekRequest {
    
    [XmlElementAttribute("UtcTime")]
    [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
    public System.DateTime UtcTime;
    
    [XmlElementAttribute("Reverse")]
    [MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=1)]
    public bool Reverse;
    
    [XmlAnyElementAttribute()]
    [MessageBodyMemberAttribute(Namespace="", Order=2)]
    public System.Xml.XmlElement[] AnyElements;
    
    public SeekRequest() {
    }
    
    public SeekRequest(System.DateTime UtcTime, bool Reverse, System.Xml.XmlElement[] AnyElements) {
        this.UtcTime = UtcTime;
        this.Reverse = Reverse;
        this.AnyElements = AnyElements;
    }
}

[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0"), 
 DebuggerStepThroughAttribute(), 
 MessageContractAttribute(WrapperName="SeekResponse", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
public class SeekResponse {
    
    public SeekResponse() {
    }
}

[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0"), 
 DebuggerStepThroughAttribute(), 
 MessageContractAttribute(WrapperName="SetSynchronizationPointResponse", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
public class SetSynchronizationPointResponse {
    
    public SetSynchronizationPointResponse() {
    }
}

[GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0"), 
 DebuggerStepThroughAttribute(), 
 MessageContractAttribute(IsWrapped=false)]
public class NotifyMessage {
    
    [MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    [XmlElementAttribute("Notify")]
    public MideDor.OnvifEvents.Notify Notify;
    
    public NotifyMessage() {
    }
    
    public NotifyMessage(MideDor.OnvifEvents.Notify Notify) {
        this.Notify = Notify;
    }
}
