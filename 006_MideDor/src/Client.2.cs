#pragma warning disable 1591

[System.ServiceModel.MessageContractAttribute(WrapperName="GetMediaAttributes", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class GetMediaAttributesRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("RecordingTokens")]
    public string[] RecordingTokens;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public System.DateTime SearchTime;
    
    public GetMediaAttributesRequest() {
    }
    
    public GetMediaAttributesRequest(string[] RecordingTokens, System.DateTime SearchTime) {
        this.RecordingTokens = RecordingTokens;
        this.SearchTime = SearchTime;
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetMediaAttributesResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class GetMediaAttributesResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("MediaAttributes")]
    public MideDor.OnvifRecordingSearch.MediaAttributes[] MediaAttributes;
    
    public GetMediaAttributesResponse() {
    }
    
    public GetMediaAttributesResponse(MideDor.OnvifRecordingSearch.MediaAttributes[] MediaAttributes) {
        this.MediaAttributes = MediaAttributes;
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindRecordings", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class FindRecordingsRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0, Name="Scope")]
    public MideDor.OnvifRecordingSearch.SearchScope Scope;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1, Name="MaxMatches")]
    public int MaxMatches;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2, Name="KeepAliveTime")]
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    public string KeepAliveTime;
    
    public FindRecordingsRequest() {
    }
    
    public FindRecordingsRequest(MideDor.OnvifRecordingSearch.SearchScope Scope, int MaxMatches, string KeepAliveTime) {
        this.Scope = Scope;
        this.MaxMatches = MaxMatches;
        this.KeepAliveTime = KeepAliveTime;
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindRecordingsResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class FindRecordingsResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0, Name="SearchToken")]
    public string SearchToken;
    
    public FindRecordingsResponse() {
    }
    
    public FindRecordingsResponse(string SearchToken) {
        this.SearchToken = SearchToken;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetRecordingSearchResults", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class GetRecordingSearchResultsRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0, Name="SearchToken")]
    public string SearchToken;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1, Name="MinResults")]
    public int MinResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2, Name="MaxResults")]
    public int MaxResults;
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3, Name="WaitTime")]
    public string WaitTime;
    
    public GetRecordingSearchResultsRequest() {
    }
    
    public GetRecordingSearchResultsRequest(string SearchToken, int MinResults, int MaxResults, string WaitTime) {
        this.SearchToken = SearchToken;
        this.MinResults = MinResults;
        this.MaxResults = MaxResults;
        this.WaitTime = WaitTime;
    }
}

[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetRecordingSearchResultsResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class GetRecordingSearchResultsResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0, Name="ResultList")]
    public MideDor.OnvifRecordingSearch.FindRecordingResultList ResultList;
    
    public GetRecordingSearchResultsResponse() {
    }
    
    public GetRecordingSearchResultsResponse(MideDor.OnvifRecordingSearch.FindRecordingResultList ResultList) {
        this.ResultList = ResultList;
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindEvents", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class FindEventsRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="StartPoint", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public System.DateTime StartPoint;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="EndPoint", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public System.DateTime EndPoint;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="Scope", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
    public MideDor.OnvifRecordingSearch.SearchScope Scope;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="SearchFilter", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
    public MideDor.OnvifRecordingSearch.EventFilter SearchFilter;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="IncludeStartState", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=4)]
    public bool IncludeStartState;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="MaxMatches", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=5)]
    public int MaxMatches;
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    [System.ServiceModel.MessageBodyMemberAttribute(Name="KeepAliveTime", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=6)]
    public string KeepAliveTime;
    
    public FindEventsRequest() {
    }
    
    public FindEventsRequest(System.DateTime StartPoint, System.DateTime EndPoint, MideDor.OnvifRecordingSearch.SearchScope Scope, MideDor.OnvifRecordingSearch.EventFilter SearchFilter, bool IncludeStartState, int MaxMatches, string KeepAliveTime) {
        this.StartPoint = StartPoint;
        this.EndPoint = EndPoint;
        this.Scope = Scope;
        this.SearchFilter = SearchFilter;
        this.IncludeStartState = IncludeStartState;
        this.MaxMatches = MaxMatches;
        this.KeepAliveTime = KeepAliveTime;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindEventsResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class FindEventsResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="SearchToken", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public string SearchToken;
    
    public FindEventsResponse() {
    }
    
    public FindEventsResponse(string SearchToken) {
        this.SearchToken = SearchToken;
    }
}

[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetEventSearchResults", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class GetEventSearchResultsRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="SearchToken", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public string SearchToken;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="MinResults", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public int MinResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="MaxResults", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
    public int MaxResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="WaitTime", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    public string WaitTime;
    
    public GetEventSearchResultsRequest() {
    }
    
    public GetEventSearchResultsRequest(string SearchToken, int MinResults, int MaxResults, string WaitTime) {
        this.SearchToken = SearchToken;
        this.MinResults = MinResults;
        this.MaxResults = MaxResults;
        this.WaitTime = WaitTime;
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetEventSearchResultsResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class GetEventSearchResultsResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="ResultList", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public MideDor.OnvifRecordingSearch.FindEventResultList ResultList;
    
    public GetEventSearchResultsResponse() {
    }
    
    public GetEventSearchResultsResponse(MideDor.OnvifRecordingSearch.FindEventResultList ResultList) {
        this.ResultList = ResultList;
    }
}

[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindPTZPosition", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class FindPTZPositionRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public System.DateTime StartPoint;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public System.DateTime EndPoint;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
    public MideDor.OnvifRecordingSearch.SearchScope Scope;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
    public MideDor.OnvifRecordingSearch.PTZPositionFilter Filter;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=4)]
    public int MaxMatches;
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=5)]
    public string KeepAliveTime;
    
    public FindPTZPositionRequest() {
    }
    
    public FindPTZPositionRequest(System.DateTime StartPoint, System.DateTime EndPoint, MideDor.OnvifRecordingSearch.SearchScope Scope, MideDor.OnvifRecordingSearch.PTZPositionFilter Filter, int MaxMatches, string KeepAliveTime) {
        this.StartPoint = StartPoint;
        this.EndPoint = EndPoint;
        this.Scope = Scope;
        this.Filter = Filter;
        this.MaxMatches = MaxMatches;
        this.KeepAliveTime = KeepAliveTime;
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindPTZPositionResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class FindPTZPositionResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public string SearchToken;
    
    public FindPTZPositionResponse() {
    }
    
    public FindPTZPositionResponse(string SearchToken) {
        this.SearchToken = SearchToken;
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetPTZPositionSearchResults", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class GetPTZPositionSearchResultsRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public string SearchToken;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public int MinResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
    public int MaxResults;
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
    public string WaitTime;
    
    public GetPTZPositionSearchResultsRequest() {
    }
    
    public GetPTZPositionSearchResultsRequest(string SearchToken, int MinResults, int MaxResults, string WaitTime) {
        this.SearchToken = SearchToken;
        this.MinResults = MinResults;
        this.MaxResults = MaxResults;
        this.WaitTime = WaitTime;
    }
}

[System.ServiceModel.MessageContractAttribute(WrapperName="GetPTZPositionSearchResultsResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class GetPTZPositionSearchResultsResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public MideDor.OnvifRecordingSearch.FindPTZPositionResultList ResultList;
    
    public GetPTZPositionSearchResultsResponse() {
    }
    
    public GetPTZPositionSearchResultsResponse(MideDor.OnvifRecordingSearch.FindPTZPositionResultList ResultList) {
        this.ResultList = ResultList;
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindMetadata", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class FindMetadataRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public System.DateTime StartPoint;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public System.DateTime EndPoint;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
    public MideDor.OnvifRecordingSearch.SearchScope Scope;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
    public MideDor.OnvifRecordingSearch.MetadataFilter MetadataFilter;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=4)]
    public int MaxMatches;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=5)]
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    public string KeepAliveTime;
    
    public FindMetadataRequest() {
    }
    
    public FindMetadataRequest(System.DateTime StartPoint, System.DateTime EndPoint, MideDor.OnvifRecordingSearch.SearchScope Scope, MideDor.OnvifRecordingSearch.MetadataFilter MetadataFilter, int MaxMatches, string KeepAliveTime) {
        this.StartPoint = StartPoint;
        this.EndPoint = EndPoint;
        this.Scope = Scope;
        this.MetadataFilter = MetadataFilter;
        this.MaxMatches = MaxMatches;
        this.KeepAliveTime = KeepAliveTime;
    }
}

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindMetadataResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class FindMetadataResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public string SearchToken;
    
    public FindMetadataResponse() {
    }
    
    public FindMetadataResponse(string SearchToken) {
        this.SearchToken = SearchToken;
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetMetadataSearchResults", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class GetMetadataSearchResultsRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public string SearchToken;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public int MinResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
    public int MaxResults;
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
    public string WaitTime;
    
    public GetMetadataSearchResultsRequest() {
    }
    
    public GetMetadataSearchResultsRequest(string SearchToken, int MinResults, int MaxResults, string WaitTime) {
        this.SearchToken = SearchToken;
        this.MinResults = MinResults;
        this.MaxResults = MaxResults;
        this.WaitTime = WaitTime;
    }
}
#pragma warning restore 1591
