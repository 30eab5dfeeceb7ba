namespace CameraStreaming
{
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ServiceModel;
    using System.ComponentModel;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="FindEventsResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
    public class FindEventsRequest
    {
        
        /// <remarks/>
        [MessageBodyMember(Name="SearchToken", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
        public string SearchToken;
        
        /// <remarks/>
        public FindEventsRequest()
        {
        }
        
        /// <remarks/>
        public FindEventsRequest(string SearchToken)
        {
            this.SearchToken = SearchToken;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="GetEventSearchResults", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
    public class GetEventSearchResultsRequest
    {
        
        /// <remarks/>
        [MessageBodyMember(Name="SearchToken", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
        public string SearchToken;
        
        /// <remarks/>
        [MessageBodyMember(Name="MinResults", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
        public int MinResults;
        
        /// <remarks/>
        [MessageBodyMember(Name="MaxResults", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
        public int MaxResults;
        
        /// <remarks/>
        [MessageBodyMember(Name="WaitTime", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
        [XmlElementAttribute(DataType="duration")]
        public string WaitTime;

        /// <remarks/>
        public GetEventSearchResultsRequest()
        {
        }
        
        /// <remarks/>
        public GetEventSearchResultsRequest(string SearchToken, int MinResults, int MaxResults, string WaitTime)
        {
            this.SearchToken = SearchToken;
            this.MinResults = MinResults;
            this.MaxResults = MaxResults;
            this.WaitTime = WaitTime;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="GetEventSearchResultsResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
    public class GetEventSearchResultsResponse
    {
        
        /// <remarks/>
        [MessageBodyMember(Name="ResultList", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
        public MideDor.OnvifRecordingSearch.FindEventResultList ResultList;
        
        /// <remarks/>
        public GetEventSearchResultsResponse()
        {
        }
        
        /// <remarks/>
        public GetEventSearchResultsResponse(MideDor.OnvifRecordingSearch.FindEventResultList ResultList)
        {
            this.ResultList = ResultList;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="GetMetadataSearchResultsResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
    public class GetMetadataSearchResultsResponse
    {
        
        /// <remarks/>
        [MessageBodyMemberAttribute(Name="ResultList", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
        public MideDor.OnvifRecordingSearch.FindMetadataResultList MetadataResults;
        
        /// <remarks/>
        public GetMetadataSearchResultsResponse()
        {
        }
        
        /// <remarks/>
        public GetMetadataSearchResultsResponse(MideDor.OnvifRecordingSearch.FindMetadataResultList Result)
        {
            this.MetadataResults = Result;
        }
    }
}
namespace CameraStreaming
{
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.ServiceModel;
    using System.ComponentModel;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="GetRecordings", WrapperNamespace="http://www.onvif.org/ver10/recording/wsdl", IsWrapped=true)]
    public class GetRecordingsRequest
    {
        
        /// <remarks/>
        public GetRecordingsRequest()
        {
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [MessageContractAttribute(WrapperName = "PullMessagesResponse", WrapperNamespace = "http://www.onvif.org/ver10/events/wsdl", IsWrapped = true)]
    public class PullMessagesResponse
    {
        [XmlElement("CurrentTime")]
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/events/wsdl", Order = 0)]
        public System.DateTime CurrentTime;

        /// <remarks/>
        [XmlElement("TerminationTime")]
        [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/events/wsdl", Order = 1)]
        public System.DateTime TerminationTime;

        /// <remarks/>
        [XmlElement("NotificationMessage", Namespace = "http://docs.oasis-open.org/wsn/b-2")]
        [MessageBodyMember(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=2)]
        public MideDor.OnvifEvents.NotificationMessageHolderType[] NotificationMessages;

        /// <remarks/>
        public PullMessagesResponse()
        {
        }

        /// <remarks/>
        public PullMessagesResponse(System.DateTime CurrentTime, System.DateTime TerminationTime, MideDor.OnvifEvents.NotificationMessageHolderType[] NotificationMessage)
        {
            this.CurrentTime = CurrentTime;
            this.TerminationTime = TerminationTime;
            this.NotificationMessages = NotificationMessage;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [MessageContractAttribute(IsWrapped=false)]
    public class DestroyPullPointResponseMessage
    {
        /// <remarks/>
        [XmlElement("DestroyPullPointResponse")]
        [MessageBodyMember(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
        public MideDor.OnvifEvents.DestroyPullPointResponse DestroyPullPointBody;

        /// <remarks/>
        public DestroyPullPointResponseMessage()
        {
        }

        /// <remarks/>
        public DestroyPullPointResponseMessage(MideDor.OnvifEvents.DestroyPullPointResponse DestroyPullPointResponse)
        {
            this.DestroyPullPointBody = DestroyPullPointResponse;
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class PullPointSubscriptionClient : System.ServiceModel.ClientBase<IPullPointSubscription>, IPullPointSubscription
    {

        /// <remarks/>
        public PullPointSubscriptionClient()
        {
        }

        /// <remarks/>
        public PullPointSubscriptionClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }

        /// <remarks/>
        public PullPointSubscriptionClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <remarks/>
        public PullPointSubscriptionClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <remarks/>
        public PullPointSubscriptionClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        /// <remarks/>
        public GetMessagesResponse GetMessages(GetMessagesRequest request)
        {
            return base.Channel.GetMessages(request);
        }

        /// <remarks/>
        public DestroyPullPointResponseMessage DestroyPullPoint(DestroyPullPointRequest request)
        {
            return base.Channel.DestroyPullPoint(request);
        }

        /// <remarks/>
        public void Notify(NotifyRequest request)
        {
            base.Channel.Notify(request);
        }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [MessageContractAttribute(IsWrapped=false)]
    public class ResumeSubscriptionResponseMessage
    {
        /// <remarks/>
        [XmlElement("ResumeSubscriptionResponse")]
        [MessageBodyMember(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
        public MideDor.OnvifEvents.ResumeSubscriptionResponse ResumeSubscriptionBody;

        /// <remarks/>
        public ResumeSubscriptionResponseMessage()
        {
        }

        /// <remarks/>
        public ResumeSubscriptionResponseMessage(MideDor.OnvifEvents.ResumeSubscriptionResponse ResumeSubscriptionResponse)
        {
            this.ResumeSubscriptionBody = ResumeSubscriptionResponse;
        }
    }
}
