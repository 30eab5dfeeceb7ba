using System;
using System.ServiceModel;
using System.Xml.Serialization;


/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetMediaAttributes", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class GetMediaAttributesRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("RecordingTokens")]
    public string[] RecordingTokens;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public System.DateTime Time;
    
    public GetMediaAttributesRequest() {
    }
    
    public GetMediaAttributesRequest(string[] recordingTokens, System.DateTime time) {
        this.RecordingTokens = recordingTokens;
        this.Time = time;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetMediaAttributesResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class GetMediaAttributesResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    [System.Xml.Serialization.XmlElementAttribute("MediaAttributes")]
    public MideDor.OnvifRecordingSearch.MediaAttributes[] MediaAttributes;
    
    public GetMediaAttributesResponse() {
    }
    
    public GetMediaAttributesResponse(MideDor.OnvifRecordingSearch.MediaAttributes[] mediaAttributes) {
        this.MediaAttributes = mediaAttributes;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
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
    
    public FindRecordingsRequest(MideDor.OnvifRecordingSearch.SearchScope scope, int maxMatches, string keepAliveTime) {
        this.Scope = scope;
        this.MaxMatches = maxMatches;
        this.KeepAliveTime = keepAliveTime;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindRecordingsResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class FindRecordingsResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0, Name="SearchToken")]
    public string SearchToken;
    
    public FindRecordingsResponse() {
    }
    
    public FindRecordingsResponse(string searchToken) {
        this.SearchToken = searchToken;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetRecordingSearchResults", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class GetRecordingSearchResultsRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0, Name="SearchToken")]
    public string SearchToken;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1, Name="MinResults")]
    public int MinResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2, Name="MaxResults")]
    public int MaxResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3, Name="WaitTime")]
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    public string WaitTime;
    
    public GetRecordingSearchResultsRequest() {
    }
    
    public GetRecordingSearchResultsRequest(string searchToken, int minResults, int maxResults, string waitTime) {
        this.SearchToken = searchToken;
        this.MinResults = minResults;
        this.MaxResults = maxResults;
        this.WaitTime = waitTime;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetRecordingSearchResultsResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class GetRecordingSearchResultsResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0, Name="ResultList")]
    public MideDor.OnvifRecordingSearch.FindRecordingResultList ResultList;
    
    public GetRecordingSearchResultsResponse() {
    }
    
    public GetRecordingSearchResultsResponse(MideDor.OnvifRecordingSearch.FindRecordingResultList resultList) {
        this.ResultList = resultList;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindEvents", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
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
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="KeepAliveTime", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=6)]
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    public string KeepAliveTime;
    
    public FindEventsRequest() {
    }
    
    public FindEventsRequest(System.DateTime startPoint, System.DateTime endPoint, MideDor.OnvifRecordingSearch.SearchScope scope, MideDor.OnvifRecordingSearch.EventFilter searchFilter, bool includeStartState, int maxMatches, string keepAliveTime) {
        this.StartPoint = startPoint;
        this.EndPoint = endPoint;
        this.Scope = scope;
        this.SearchFilter = searchFilter;
        this.IncludeStartState = includeStartState;
        this.MaxMatches = maxMatches;
        this.KeepAliveTime = keepAliveTime;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindEventsResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class FindEventsResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="SearchToken", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public string SearchToken;
    
    public FindEventsResponse() {
    }
    
    public FindEventsResponse(string searchToken) {
        this.SearchToken = searchToken;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetEventSearchResults", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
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
    
    public GetEventSearchResultsRequest(string searchToken, int minResults, int maxResults, string waitTime) {
        this.SearchToken = searchToken;
        this.MinResults = minResults;
        this.MaxResults = maxResults;
        this.WaitTime = waitTime;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetEventSearchResultsResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class GetEventSearchResultsResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="ResultList", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public MideDor.OnvifRecordingSearch.FindEventResultList ResultList;
    
    public GetEventSearchResultsResponse() {
    }
    
    public GetEventSearchResultsResponse(MideDor.OnvifRecordingSearch.FindEventResultList resultList) {
        this.ResultList = resultList;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindPTZPosition", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class FindPTZPositionRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public System.DateTime StartPoint;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public System.DateTime EndPoint;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
    public MideDor.OnvifRecordingSearch.SearchScope Scope;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
    public MideDor.OnvifRecordingSearch.PTZPositionFilter SearchFilter;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=4)]
    public int MaxMatches;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=5)]
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    public string KeepAliveTime;
    
    public FindPTZPositionRequest() {
    }
    
    public FindPTZPositionRequest(System.DateTime startPoint, System.DateTime endPoint, MideDor.OnvifRecordingSearch.SearchScope scope, MideDor.OnvifRecordingSearch.PTZPositionFilter searchFilter, int maxMatches, string keepAliveTime) {
        this.StartPoint = startPoint;
        this.EndPoint = endPoint;
        this.Scope = scope;
        this.SearchFilter = searchFilter;
        this.MaxMatches = maxMatches;
        this.KeepAliveTime = keepAliveTime;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindPTZPositionResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class FindPTZPositionResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public string SearchToken;
    
    public FindPTZPositionResponse() {
    }
    
    public FindPTZPositionResponse(string searchToken) {
        this.SearchToken = searchToken;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetPTZPositionSearchResults", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class GetPTZPositionSearchResultsRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public string SearchToken;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public int MinResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
    public int MaxResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    public string WaitTime;
    
    public GetPTZPositionSearchResultsRequest() {
    }
    
    public GetPTZPositionSearchResultsRequest(string searchToken, int minResults, int maxResults, string waitTime) {
        this.SearchToken = searchToken;
        this.MinResults = minResults;
        this.MaxResults = maxResults;
        this.WaitTime = waitTime;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetPTZPositionSearchResultsResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class GetPTZPositionSearchResultsResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public MideDor.OnvifRecordingSearch.FindPTZPositionResultList ResultList;
    
    public GetPTZPositionSearchResultsResponse() {
    }
    
    public GetPTZPositionSearchResultsResponse(MideDor.OnvifRecordingSearch.FindPTZPositionResultList resultList) {
        this.ResultList = resultList;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindMetadata", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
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
    
    public FindMetadataRequest(System.DateTime startPoint, System.DateTime endPoint, MideDor.OnvifRecordingSearch.SearchScope scope, MideDor.OnvifRecordingSearch.MetadataFilter metadataFilter, int maxMatches, string keepAliveTime) {
        this.StartPoint = startPoint;
        this.EndPoint = endPoint;
        this.Scope = scope;
        this.MetadataFilter = metadataFilter;
        this.MaxMatches = maxMatches;
        this.KeepAliveTime = keepAliveTime;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindMetadataResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class FindMetadataResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public string SearchToken;
    
    public FindMetadataResponse() {
    }
    
    public FindMetadataResponse(string searchToken) {
        this.SearchToken = searchToken;
    }
}

/// <remarks/>
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetMetadataSearchResults", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
public class GetMetadataSearchResultsRequest {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public string SearchToken;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public int MinResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
    public int MaxResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    public string WaitTime;
    
    public GetMetadataSearchResultsRequest() {
    }
    
    public GetMetadataSearchResultsRequest(string searchToken, int minResults, int maxResults, string waitTime) {
        this.SearchToken = searchToken;
        this.MinResults = minResults;
        this.MaxResults = maxResults;
        this.WaitTime = waitTime;
    }
}
