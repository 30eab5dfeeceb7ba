namespace MideDor.OnvifRecordingSearch {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="FindEvents", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class FindEventsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="StartPoint", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
        public System.DateTime StartPoint;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="EndPoint", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
        public System.DateTime EndPoint;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="Scope", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
        public SearchScope Scope;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SearchFilter", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
        public EventFilter SearchFilter;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="IncludeStartState", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=4)]
        public bool IncludeStartState;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="MaxMatches", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=5)]
        public int MaxMatches;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
        [System.ServiceModel.MessageBodyMemberAttribute(Name="KeepAliveTime", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=6)]
        public string KeepAliveTime;
        
        public FindEventsRequest() {
        }
        
        public FindEventsRequest(System.DateTime StartPoint, System.DateTime EndPoint, SearchScope Scope, EventFilter SearchFilter, bool IncludeStartState, int MaxMatches, string KeepAliveTime) {
            this.StartPoint = StartPoint;
            this.EndPoint = EndPoint;
            this.Scope = Scope;
            this.SearchFilter = SearchFilter;
            this.IncludeStartState = IncludeStartState;
            this.MaxMatches = MaxMatches;
            this.KeepAliveTime = KeepAliveTime;
        }
    }
}
