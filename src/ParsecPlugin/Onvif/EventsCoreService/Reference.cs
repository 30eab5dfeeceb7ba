namespace ParsecPlugin.Onvif.EventsCoreService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEventPropertiesResponse", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class GetEventPropertiesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("TopicNamespaceLocation", DataType="anyURI")]
        public string[] TopicNamespaceLocation;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2")]
        public bool FixedTopicSet;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/t-1", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://docs.oasis-open.org/wsn/t-1")]
        public ParsecPlugin.Onvif.EventsCoreService.TopicSetType TopicSet;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=3)]
        [System.Xml.Serialization.XmlElementAttribute("TopicExpressionDialect", Namespace="http://docs.oasis-open.org/wsn/b-2", DataType="anyURI")]
        public string[] TopicExpressionDialect;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=4)]
        [System.Xml.Serialization.XmlElementAttribute("MessageContentFilterDialect", DataType="anyURI")]
        public string[] MessageContentFilterDialect;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=5)]
        [System.Xml.Serialization.XmlElementAttribute("ProducerPropertiesFilterDialect", DataType="anyURI")]
        public string[] ProducerPropertiesFilterDialect;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=6)]
        [System.Xml.Serialization.XmlElementAttribute("MessageContentSchemaLocation", DataType="anyURI")]
        public string[] MessageContentSchemaLocation;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=7)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public GetEventPropertiesResponse() {
        }
        
        public GetEventPropertiesResponse(string[] TopicNamespaceLocation, bool FixedTopicSet, ParsecPlugin.Onvif.EventsCoreService.TopicSetType TopicSet, string[] TopicExpressionDialect, string[] MessageContentFilterDialect, string[] ProducerPropertiesFilterDialect, string[] MessageContentSchemaLocation, System.Xml.XmlElement[] Any) {
            this.TopicNamespaceLocation = TopicNamespaceLocation;
            this.FixedTopicSet = FixedTopicSet;
            this.TopicSet = TopicSet;
            this.TopicExpressionDialect = TopicExpressionDialect;
            this.MessageContentFilterDialect = MessageContentFilterDialect;
            this.ProducerPropertiesFilterDialect = ProducerPropertiesFilterDialect;
            this.MessageContentSchemaLocation = MessageContentSchemaLocation;
            this.Any = Any;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class EventBrokerConfig : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string addressField;
        
        private string topicPrefixField;
        
        private string userNameField;
        
        private string passwordField;
        
        private string certificateIDField;
        
        private FilterType publishFilterField;
        
        private int qoSField;

        private bool qoSFieldSpecified;

        private string statusField;

        private System.Xml.XmlElement[] anyField;
        
        private System.Xml.XmlAttribute[] anyAttrField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0, DataType="anyURI")]
        public string Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
                this.RaisePropertyChanged("Address");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string TopicPrefix {
            get {
                return this.topicPrefixField;
            }
            set {
                this.topicPrefixField = value;
                this.RaisePropertyChanged("TopicPrefix");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string UserName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
                this.RaisePropertyChanged("UserName");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
                this.RaisePropertyChanged("Password");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4, DataType="token")]
        public string CertificateID {
            get {
                return this.certificateIDField;
            }
            set {
                this.certificateIDField = value;
                this.RaisePropertyChanged("CertificateID");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public FilterType PublishFilter {
            get {
                return this.publishFilterField;
            }
            set {
                this.publishFilterField = value;
                this.RaisePropertyChanged("PublishFilter");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public int QoS {
            get {
                return this.qoSField;
            }
            set {
                this.qoSField = value;
                this.RaisePropertyChanged("QoS");
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool QoSSpecified {
            get {
                return this.qoSFieldSpecified;
            }
            set {
                this.qoSFieldSpecified = value;
                this.RaisePropertyChanged("QoSSpecified");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
                this.RaisePropertyChanged("Status");
            }
        }
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=8)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
                this.RaisePropertyChanged("Any");
            }
        }
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
                this.RaisePropertyChanged("AnyAttr");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEventBrokers", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class GetEventBrokersRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="anyURI")]
        public string Address;
        
        public GetEventBrokersRequest() {
        }
        
        public GetEventBrokersRequest(string Address) {
            this.Address = Address;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEventBrokersResponse", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class GetEventBrokersResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("EventBroker")]
        public EventBrokerConfig[] EventBroker;
        
        public GetEventBrokersResponse() {
        }
        
        public GetEventBrokersResponse(ParsecPlugin.Onvif.EventsCoreService.EventBrokerConfig[] EventBroker) {
            this.EventBroker = EventBroker;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class EventPortTypeClient : System.ServiceModel.ClientBase<EventPortType>, EventPortType {
        
        public EventPortTypeClient() {
        }
        
        public EventPortTypeClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public EventPortTypeClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public EventPortTypeClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public EventPortTypeClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public ParsecPlugin.Onvif.EventsCoreService.Capabilities GetServiceCapabilities() {
            return base.Channel.GetServiceCapabilities();
        }
        
        public System.Threading.Tasks.Task<ParsecPlugin.Onvif.EventsCoreService.Capabilities> GetServiceCapabilitiesAsync() {
            return base.Channel.GetServiceCapabilitiesAsync();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecPlugin.Onvif.EventsCoreService.CreatePullPointSubscriptionResponse ParsecPlugin.Onvif.EventsCoreService.EventPortType.CreatePullPointSubscription(ParsecPlugin.Onvif.EventsCoreService.CreatePullPointSubscriptionRequest request) {
            return base.Channel.CreatePullPointSubscription(request);
        }
        
        public ParsecPlugin.Onvif.EventsCoreService.EndpointReferenceType CreatePullPointSubscription(ParsecPlugin.Onvif.EventsCoreService.FilterType Filter, string InitialTerminationTime, ParsecPlugin.Onvif.EventsCoreService.CreatePullPointSubscriptionSubscriptionPolicy SubscriptionPolicy, ref System.Xml.XmlElement[] Any, out System.DateTime CurrentTime, out System.Nullable<System.DateTime> TerminationTime) {
            ParsecPlugin.Onvif.EventsCoreService.CreatePullPointSubscriptionRequest inValue = new ParsecPlugin.Onvif.EventsCoreService.CreatePullPointSubscriptionRequest();
            inValue.Filter = Filter;
            inValue.InitialTerminationTime = InitialTerminationTime;
            inValue.SubscriptionPolicy = SubscriptionPolicy;
            inValue.Any = Any;
            ParsecPlugin.Onvif.EventsCoreService.CreatePullPointSubscriptionResponse retVal = ((ParsecPlugin.Onvif.EventsCoreService.EventPortType)(this)).CreatePullPointSubscription(inValue);
            CurrentTime = retVal.CurrentTime;
            TerminationTime = retVal.TerminationTime;
            Any = retVal.Any;
            return retVal.SubscriptionReference;
        }
        
        public System.Threading.Tasks.Task<ParsecPlugin.Onvif.EventsCoreService.CreatePullPointSubscriptionResponse> CreatePullPointSubscriptionAsync(ParsecPlugin.Onvif.EventsCoreService.CreatePullPointSubscriptionRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.CreatePullPointSubscription(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecPlugin.Onvif.EventsCoreService.GetEventPropertiesResponse ParsecPlugin.Onvif.EventsCoreService.EventPortType.GetEventProperties(ParsecPlugin.Onvif.EventsCoreService.GetEventPropertiesRequest request) {
            return base.Channel.GetEventProperties(request);
        }
        
        public string[] GetEventProperties(out bool FixedTopicSet, out ParsecPlugin.Onvif.EventsCoreService.TopicSetType TopicSet, out string[] TopicExpressionDialect, out string[] MessageContentFilterDialect, out string[] ProducerPropertiesFilterDialect, out string[] MessageContentSchemaLocation, out System.Xml.XmlElement[] Any) {
            ParsecPlugin.Onvif.EventsCoreService.GetEventPropertiesRequest inValue = new ParsecPlugin.Onvif.EventsCoreService.GetEventPropertiesRequest();
            ParsecPlugin.Onvif.EventsCoreService.GetEventPropertiesResponse retVal = ((ParsecPlugin.Onvif.EventsCoreService.EventPortType)(this)).GetEventProperties(inValue);
            FixedTopicSet = retVal.FixedTopicSet;
            TopicSet = retVal.TopicSet;
            TopicExpressionDialect = retVal.TopicExpressionDialect;
            MessageContentFilterDialect = retVal.MessageContentFilterDialect;
            ProducerPropertiesFilterDialect = retVal.ProducerPropertiesFilterDialect;
            MessageContentSchemaLocation = retVal.MessageContentSchemaLocation;
            Any = retVal.Any;
            return retVal.TopicNamespaceLocation;
        }
        
        public System.Threading.Tasks.Task<ParsecPlugin.Onvif.EventsCoreService.GetEventPropertiesResponse> GetEventPropertiesAsync(ParsecPlugin.Onvif.EventsCoreService.GetEventPropertiesRequest request) {
            return base.Channel.GetEventPropertiesAsync(request);
        }
        
        public void AddEventBroker(ParsecPlugin.Onvif.EventsCoreService.EventBrokerConfig EventBroker) {
            base.Channel.AddEventBroker(EventBroker);
        }
        
        public System.Threading.Tasks.Task AddEventBrokerAsync(ParsecPlugin.Onvif.EventsCoreService.EventBrokerConfig EventBroker) {
            return base.Channel.AddEventBrokerAsync(EventBroker);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecPlugin.Onvif.EventsCoreService.DeleteEventBrokerResponse ParsecPlugin.Onvif.EventsCoreService.EventPortType.DeleteEventBroker(ParsecPlugin.Onvif.EventsCoreService.DeleteEventBrokerRequest request) {
            return base.Channel.DeleteEventBroker(request);
        }
        
        public void DeleteEventBroker(string Address) {
            ParsecPlugin.Onvif.EventsCoreService.DeleteEventBrokerRequest inValue = new ParsecPlugin.Onvif.EventsCoreService.DeleteEventBrokerRequest();
            inValue.Address = Address;
            ((ParsecPlugin.Onvif.EventsCoreService.EventPortType)(this)).DeleteEventBroker(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecPlugin.Onvif.EventsCoreService.DeleteEventBrokerResponse> ParsecPlugin.Onvif.EventsCoreService.EventPortType.DeleteEventBrokerAsync(ParsecPlugin.Onvif.EventsCoreService.DeleteEventBrokerRequest request) {
            return base.Channel.DeleteEventBrokerAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecPlugin.Onvif.EventsCoreService.DeleteEventBrokerResponse> DeleteEventBrokerAsync(string Address) {
            ParsecPlugin.Onvif.EventsCoreService.DeleteEventBrokerRequest inValue = new ParsecPlugin.Onvif.EventsCoreService.DeleteEventBrokerRequest();
            inValue.Address = Address;
            return ((ParsecPlugin.Onvif.EventsCoreService.EventPortType)(this)).DeleteEventBrokerAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecPlugin.Onvif.EventsCoreService.GetEventBrokersResponse ParsecPlugin.Onvif.EventsCoreService.EventPortType.GetEventBrokers(ParsecPlugin.Onvif.EventsCoreService.GetEventBrokersRequest request) {
            return base.Channel.GetEventBrokers(request);
        }
        
        public ParsecPlugin.Onvif.EventsCoreService.EventBrokerConfig[] GetEventBrokers(string Address) {
            ParsecPlugin.Onvif.EventsCoreService.GetEventBrokersRequest inValue = new ParsecPlugin.Onvif.EventsCoreService.GetEventBrokersRequest();
            inValue.Address = Address;
            return ((ParsecPlugin.Onvif.EventsCoreService.EventPortType)(this)).GetEventBrokers(inValue).EventBroker;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecPlugin.Onvif.EventsCoreService.GetEventBrokersResponse> ParsecPlugin.Onvif.EventsCoreService.EventPortType.GetEventBrokersAsync(ParsecPlugin.Onvif.EventsCoreService.GetEventBrokersRequest request) {
            return base.Channel.GetEventBrokersAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecPlugin.Onvif.EventsCoreService.GetEventBrokersResponse> GetEventBrokersAsync(string Address) {
            ParsecPlugin.Onvif.EventsCoreService.GetEventBrokersRequest inValue = new ParsecPlugin.Onvif.EventsCoreService.GetEventBrokersRequest();
            inValue.Address = Address;
            return ((ParsecPlugin.Onvif.EventsCoreService.EventPortType)(this)).GetEventBrokersAsync(inValue);
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="PullMessages", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class PullMessagesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
        public string Timeout;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=1)]
        public int MessageLimit;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public PullMessagesRequest() {
        }
        
        public PullMessagesRequest(string Timeout, int MessageLimit, System.Xml.XmlElement[] Any) {
            this.Timeout = Timeout;
            this.MessageLimit = MessageLimit;
            this.Any = Any;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="PullMessagesResponse", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class PullMessagesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
        public System.DateTime CurrentTime;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=1)]
        public System.DateTime TerminationTime;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute("NotificationMessage", Namespace="http://docs.oasis-open.org/wsn/b-2")]
        public NotificationMessageHolderType[] NotificationMessage;
        
        public PullMessagesResponse() {
        }
        
        public PullMessagesResponse(System.DateTime CurrentTime, System.DateTime TerminationTime, ParsecPlugin.Onvif.EventsCoreService.NotificationMessageHolderType[] NotificationMessage) {
            this.CurrentTime = CurrentTime;
            this.TerminationTime = TerminationTime;
            this.NotificationMessage = NotificationMessage;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Seek", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class SeekRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=0)]
        public System.DateTime UtcTime;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/events/wsdl", Order=1)]
        public bool Reverse;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement[] Any;
        
        public SeekRequest() {
        }
        
        public SeekRequest(System.DateTime UtcTime, bool Reverse, System.Xml.XmlElement[] Any) {
            this.UtcTime = UtcTime;
            this.Reverse = Reverse;
            this.Any = Any;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SeekResponse", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class SeekResponse {
        
        public SeekResponse() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class UnsubscribeRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
        public Unsubscribe Unsubscribe;
        
        public UnsubscribeRequest() {
        }
        
        public UnsubscribeRequest(Unsubscribe Unsubscribe) {
            this.Unsubscribe = Unsubscribe;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class UnsubscribeResponse1 {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://docs.oasis-open.org/wsn/b-2", Order=0)]
        public UnsubscribeResponse UnsubscribeResponse;
        
        public UnsubscribeResponse1() {
        }
        
        public UnsubscribeResponse1(UnsubscribeResponse UnsubscribeResponse) {
            this.UnsubscribeResponse = UnsubscribeResponse;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class PullPointSubscriptionClient : System.ServiceModel.ClientBase<PullPointSubscription>, PullPointSubscription {
        
        public PullPointSubscriptionClient() {
        }
        
        public PullPointSubscriptionClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public PullPointSubscriptionClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PullPointSubscriptionClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PullPointSubscriptionClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecPlugin.Onvif.EventsCoreService.PullMessagesResponse ParsecPlugin.Onvif.EventsCoreService.PullPointSubscription.PullMessages(ParsecPlugin.Onvif.EventsCoreService.PullMessagesRequest request) {
            return base.Channel.PullMessages(request);
        }
        
        public System.DateTime PullMessages(string Timeout, int MessageLimit, System.Xml.XmlElement[] Any, out System.DateTime TerminationTime, out ParsecPlugin.Onvif.EventsCoreService.NotificationMessageHolderType[] NotificationMessage) {
            ParsecPlugin.Onvif.EventsCoreService.PullMessagesRequest inValue = new ParsecPlugin.Onvif.EventsCoreService.PullMessagesRequest();
            inValue.Timeout = Timeout;
            inValue.MessageLimit = MessageLimit;
            inValue.Any = Any;
            ParsecPlugin.Onvif.EventsCoreService.PullMessagesResponse retVal = ((ParsecPlugin.Onvif.EventsCoreService.PullPointSubscription)(this)).PullMessages(inValue);
            TerminationTime = retVal.TerminationTime;
            NotificationMessage = retVal.NotificationMessage;
            return retVal.CurrentTime;
        }
        
        public System.Threading.Tasks.Task<ParsecPlugin.Onvif.EventsCoreService.PullMessagesResponse> PullMessagesAsync(ParsecPlugin.Onvif.EventsCoreService.PullMessagesRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.PullMessages(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecPlugin.Onvif.EventsCoreService.SeekResponse ParsecPlugin.Onvif.EventsCoreService.PullPointSubscription.Seek(ParsecPlugin.Onvif.EventsCoreService.SeekRequest request) {
            return base.Channel.Seek(request);
        }
        
        public void Seek(System.DateTime UtcTime, bool Reverse, System.Xml.XmlElement[] Any) {
            ParsecPlugin.Onvif.EventsCoreService.SeekRequest inValue = new ParsecPlugin.Onvif.EventsCoreService.SeekRequest();
            inValue.UtcTime = UtcTime;
            inValue.Reverse = Reverse;
            inValue.Any = Any;
            ((ParsecPlugin.Onvif.EventsCoreService.PullPointSubscription)(this)).Seek(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecPlugin.Onvif.EventsCoreService.SeekResponse> ParsecPlugin.Onvif.EventsCoreService.PullPointSubscription.SeekAsync(ParsecPlugin.Onvif.EventsCoreService.SeekRequest request) {
            return base.Channel.SeekAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecPlugin.Onvif.EventsCoreService.SeekResponse> SeekAsync(System.DateTime UtcTime, bool Reverse, System.Xml.XmlElement[] Any) {
            ParsecPlugin.Onvif.EventsCoreService.SeekRequest inValue = new ParsecPlugin.Onvif.EventsCoreService.SeekRequest();
            inValue.UtcTime = UtcTime;
            inValue.Reverse = Reverse;
            inValue.Any = Any;
            return ((ParsecPlugin.Onvif.EventsCoreService.PullPointSubscription)(this)).SeekAsync(inValue);
        }
        
        public void SetSynchronizationPoint() {
            base.Channel.SetSynchronizationPoint();
        }
        
        public System.Threading.Tasks.Task SetSynchronizationPointAsync() {
            return base.Channel.SetSynchronizationPointAsync();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecPlugin.Onvif.EventsCoreService.UnsubscribeResponse1 ParsecPlugin.Onvif.EventsCoreService.PullPointSubscription.Unsubscribe(ParsecPlugin.Onvif.EventsCoreService.UnsubscribeRequest request) {
            return base.Channel.Unsubscribe(request);
        }
        
        public ParsecPlugin.Onvif.EventsCoreService.UnsubscribeResponse Unsubscribe(ParsecPlugin.Onvif.EventsCoreService.Unsubscribe Unsubscribe1) {
            ParsecPlugin.Onvif.EventsCoreService.UnsubscribeRequest inValue = new ParsecPlugin.Onvif.EventsCoreService.UnsubscribeRequest();
            inValue.Unsubscribe = Unsubscribe1;
            return ((ParsecPlugin.Onvif.EventsCoreService.PullPointSubscription)(this)).Unsubscribe(inValue).UnsubscribeResponse;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecPlugin.Onvif.EventsCoreService.UnsubscribeResponse1> ParsecPlugin.Onvif.EventsCoreService.PullPointSubscription.UnsubscribeAsync(ParsecPlugin.Onvif.EventsCoreService.UnsubscribeRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.Unsubscribe(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<ParsecPlugin.Onvif.EventsCoreService.UnsubscribeResponse1> UnsubscribeAsync(ParsecPlugin.Onvif.EventsCoreService.Unsubscribe Unsubscribe) {
            ParsecPlugin.Onvif.EventsCoreService.UnsubscribeRequest inValue = new ParsecPlugin.Onvif.EventsCoreService.UnsubscribeRequest();
            inValue.Unsubscribe = Unsubscribe;
            return ((ParsecPlugin.Onvif.EventsCoreService.PullPointSubscription)(this)).UnsubscribeAsync(inValue);
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.4084.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://docs.oasis-open.org/wsn/b-2")]
    public class Notify : object, System.ComponentModel.INotifyPropertyChanged {
        
        private NotificationMessageHolderType[] notificationMessageField;
        
        private System.Xml.XmlElement[] anyField;
        
        [System.Xml.Serialization.XmlElementAttribute("NotificationMessage", Order=0)]
        public NotificationMessageHolderType[] NotificationMessage {
            get {
                return this.notificationMessageField;
            }
            set {
                this.notificationMessageField = value;
                this.RaisePropertyChanged("NotificationMessage");
            }
        }
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=1)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
                this.RaisePropertyChanged("Any");
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
