[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(WrapperName = "PullMessagesResponse", WrapperNamespace = "http://www.onvif.org/ver10/events/wsdl", IsWrapped = true)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class PullMessagesResponseMessage
{

    [System.Xml.Serialization.XmlElementAttribute("CurrentTime")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/events/wsdl", Order = 0)]
    public System.DateTime CurrentTime;

    [System.Xml.Serialization.XmlElementAttribute("TerminationTime")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://www.onvif.org/ver10/events/wsdl", Order = 1)]
    public System.DateTime TerminationTime;

    [System.Xml.Serialization.XmlElementAttribute("NotificationMessage", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=2)]
    public MideDor.OnvifEvents.NotificationMessageHolderType[] NotificationMessages;

    public PullMessagesResponseMessage() {
    }

    public PullMessagesResponseMessage(
                    System.DateTime currentTime, 
                    System.DateTime terminationTime, 
                    MideDor.OnvifEvents.NotificationMessageHolderType[] notificationMessages)
    {
        this.CurrentTime = currentTime;
        this.TerminationTime = terminationTime;
        this.NotificationMessages = notificationMessages;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(WrapperName = "Seek", WrapperNamespace = "http://www.onvif.org/ver10/events/wsdl", IsWrapped = true)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class SeekMessage
{

    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("UtcTime")]
    public System.DateTime UtcTime;

    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=1)]
    [System.Xml.Serialization.XmlElementAttribute("Reverse")]
    public bool Reverse;

    [System.Xml.Serialization.XmlAnyElementAttribute()]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
    public System.Xml.XmlElement[] Any;

    public SeekMessage()
    {
    }

    public SeekMessage(
                    System.DateTime utcTime, 
                    bool reverse, 
                    System.Xml.XmlElement[] any)
    {
        this.UtcTime = utcTime;
        this.Reverse = reverse;
        this.Any = any;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class NotifyMessage
{

    [System.Xml.Serialization.XmlElementAttribute("Notify")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.Notify Notify;

    public NotifyMessage()
    {
    }

    public NotifyMessage(MideDor.OnvifEvents.Notify notify)
    {
        this.Notify = notify;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class SubscribeMessage
{

    [System.Xml.Serialization.XmlElementAttribute("Subscribe")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.Subscribe Subscribe;

    public SubscribeMessage()
    {
    }

    public SubscribeMessage(MideDor.OnvifEvents.Subscribe subscribe)
    {
        this.Subscribe = subscribe;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class SubscribeResponseMessage
{

    [System.Xml.Serialization.XmlElementAttribute("SubscribeResponse")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.SubscribeResponse SubscribeResponse;

    public SubscribeResponseMessage()
    {
    }

    public SubscribeResponseMessage(MideDor.OnvifEvents.SubscribeResponse subscribeResponse)
    {
        this.SubscribeResponse = subscribeResponse;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class GetCurrentMessageRequest
{

    [System.Xml.Serialization.XmlElementAttribute("GetCurrentMessage")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.GetCurrentMessage GetCurrentMessage;

    public GetCurrentMessageRequest()
    {
    }

    public GetCurrentMessageRequest(MideDor.OnvifEvents.GetCurrentMessage getCurrentMessage)
    {
        this.GetCurrentMessage = getCurrentMessage;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class GetCurrentMessageResponseMessage
{

    [System.Xml.Serialization.XmlElementAttribute("GetCurrentMessageResponse")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.GetCurrentMessageResponse GetCurrentMessageResponse;

    public GetCurrentMessageResponseMessage()
    {
    }

    public GetCurrentMessageResponseMessage(MideDor.OnvifEvents.GetCurrentMessageResponse getCurrentMessageResponse)
    {
        this.GetCurrentMessageResponse = getCurrentMessageResponse;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class GetMessagesRequest
{

    [System.Xml.Serialization.XmlElementAttribute("GetMessages")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.GetMessages GetMessages;

    public GetMessagesRequest()
    {
    }

    public GetMessagesRequest(MideDor.OnvifEvents.GetMessages getMessages)
    {
        this.GetMessages = getMessages;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class GetMessagesResponseMessage
{

    [System.Xml.Serialization.XmlElementAttribute("GetMessagesResponse")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.GetMessagesResponse GetMessagesResponse;

    public GetMessagesResponseMessage()
    {
    }

    public GetMessagesResponseMessage(MideDor.OnvifEvents.GetMessagesResponse getMessagesResponse)
    {
        this.GetMessagesResponse = getMessagesResponse;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class DestroyPullPointRequest
{

    [System.Xml.Serialization.XmlElementAttribute("DestroyPullPoint")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.DestroyPullPoint DestroyPullPoint;

    public DestroyPullPointRequest()
    {
    }

    public DestroyPullPointRequest(MideDor.OnvifEvents.DestroyPullPoint destroyPullPoint)
    {
        this.DestroyPullPoint = destroyPullPoint;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class DestroyPullPointResponseMessage
{

    [System.Xml.Serialization.XmlElementAttribute("DestroyPullPointResponse")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.DestroyPullPointResponse DestroyPullPointResponse;

    public DestroyPullPointResponseMessage()
    {
    }

    public DestroyPullPointResponseMessage(MideDor.OnvifEvents.DestroyPullPointResponse destroyPullPointResponse)
    {
        this.DestroyPullPointResponse = destroyPullPointResponse;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class CreatePullPointRequest
{

    [System.Xml.Serialization.XmlElementAttribute("CreatePullPoint")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public global::CreatePullPoint CreatePullPoint;

    public CreatePullPointRequest()
    {
    }

    public CreatePullPointRequest(global::CreatePullPoint createPullPoint)
    {
        this.CreatePullPoint = createPullPoint;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class CreatePullPointResponseMessage
{

    [System.Xml.Serialization.XmlElementAttribute("CreatePullPointResponse")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.CreatePullPointResponse CreatePullPointResponse;

    public CreatePullPointResponseMessage()
    {
    }

    public CreatePullPointResponseMessage(MideDor.OnvifEvents.CreatePullPointResponse createPullPointResponse)
    {
        this.CreatePullPointResponse = createPullPointResponse;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class RenewRequest
{

    [System.Xml.Serialization.XmlElementAttribute("Renew")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.Renew Renew;

    public RenewRequest()
    {
    }

    public RenewRequest(MideDor.OnvifEvents.Renew renew)
    {
        this.Renew = renew;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class RenewResponseMessage
{

    [System.Xml.Serialization.XmlElementAttribute("RenewResponse")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.RenewResponse RenewResponse;

    public RenewResponseMessage()
    {
    }

    public RenewResponseMessage(MideDor.OnvifEvents.RenewResponse renewResponse)
    {
        this.RenewResponse = renewResponse;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class UnsubscribeRequest
{

    [System.Xml.Serialization.XmlElementAttribute("Unsubscribe")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.Unsubscribe Unsubscribe;

    public UnsubscribeRequest()
    {
    }

    public UnsubscribeRequest(MideDor.OnvifEvents.Unsubscribe unsubscribe)
    {
        this.Unsubscribe = unsubscribe;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class UnsubscribeResponseMessage
{

    [System.Xml.Serialization.XmlElementAttribute("UnsubscribeResponse")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.UnsubscribeResponse UnsubscribeResponse;

    public UnsubscribeResponseMessage()
    {
    }

    public UnsubscribeResponseMessage(MideDor.OnvifEvents.UnsubscribeResponse unsubscribeResponse)
    {
        this.UnsubscribeResponse = unsubscribeResponse;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class PauseSubscriptionRequest
{

    [System.Xml.Serialization.XmlElementAttribute("PauseSubscription")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.PauseSubscription PauseSubscription;

    public PauseSubscriptionRequest()
    {
    }

    public PauseSubscriptionRequest(MideDor.OnvifEvents.PauseSubscription pauseSubscription)
    {
        this.PauseSubscription = pauseSubscription;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class PauseSubscriptionResponseMessage
{

    [System.Xml.Serialization.XmlElementAttribute("PauseSubscriptionResponse")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.PauseSubscriptionResponse PauseSubscriptionResponse;

    public PauseSubscriptionResponseMessage()
    {
    }

    public PauseSubscriptionResponseMessage(MideDor.OnvifEvents.PauseSubscriptionResponse pauseSubscriptionResponse)
    {
        this.PauseSubscriptionResponse = pauseSubscriptionResponse;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class ResumeSubscriptionRequest
{

    [System.Xml.Serialization.XmlElementAttribute("ResumeSubscription")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.ResumeSubscription ResumeSubscription;

    public ResumeSubscriptionRequest()
    {
    }

    public ResumeSubscriptionRequest(MideDor.OnvifEvents.ResumeSubscription resumeSubscription)
    {
        this.ResumeSubscription = resumeSubscription;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(IsWrapped=false)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class ResumeSubscriptionResponseMessage
{

    [System.Xml.Serialization.XmlElementAttribute("ResumeSubscriptionResponse")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
    public MideDor.OnvifEvents.ResumeSubscriptionResponse ResumeSubscriptionResponse;

    public ResumeSubscriptionResponseMessage()
    {
    }

    public ResumeSubscriptionResponseMessage(MideDor.OnvifEvents.ResumeSubscriptionResponse resumeSubscriptionResponse)
    {
        this.ResumeSubscriptionResponse = resumeSubscriptionResponse;
    }
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(WrapperName = "GetSystemBackup", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class GetSystemBackupRequest
{
}
  
[System.Diagnostics.DebuggerStepThrough]
[System.ServiceModel.MessageContract(WrapperName = "SetScopes", WrapperNamespace = "http://www.onvif.org/ver10/device/wsdl", IsWrapped = true)]
[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class SetScopesRequest
{

    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/device/wsdl", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("Scopes", DataType="anyURI")]
    public string[] Scopes;

    public SetScopesRequest()
    {
    }

    public SetScopesRequest(string[] scopes)
    {
        this.Scopes = scopes;
    }
}
