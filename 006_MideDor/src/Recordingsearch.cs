/// <remarks/>
[System.ServiceModel.MessageContractAttribute(WrapperName="GetEventSearchResults", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class GetEventSearchResults {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="SearchToken", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public string SearchToken;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="MinResults", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public int MinResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="MaxResults", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
    public int MaxResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Name="WaitTime", Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    public string WaitTime;
    
    public GetEventSearchResults() {
    }
    
    public GetEventSearchResults(string searchToken, int minResults, int maxResults, string waitTime) {
        this.SearchToken = searchToken;
        this.MinResults = minResults;
        this.MaxResults = maxResults;
        this.WaitTime = waitTime;
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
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
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindPTZPosition", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class FindPTZPosition {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public System.DateTime StartTime;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public System.DateTime EndTime;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
    public MideDor.OnvifRecordingSearch.SearchScope Scope;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
    public MideDor.OnvifRecordingSearch.PTZPositionFilter PTZPositionFilter;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=4)]
    public int MaxResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=5)]
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    public string Timeout;
    
    public FindPTZPosition() {
    }
    
    public FindPTZPosition(System.DateTime startTime, System.DateTime endTime, MideDor.OnvifRecordingSearch.SearchScope scope, MideDor.OnvifRecordingSearch.PTZPositionFilter ptzPositionFilter, int maxResults, string timeout) {
        this.StartTime = startTime;
        this.EndTime = endTime;
        this.Scope = scope;
        this.PTZPositionFilter = ptzPositionFilter;
        this.MaxResults = maxResults;
        this.Timeout = timeout;
    }
}

/// <remarks/>
[System.ServiceModel.MessageContractAttribute(WrapperName="FindPTZPositionResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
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
[System.ServiceModel.MessageContractAttribute(WrapperName="GetPTZPositionSearchResults", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class GetPTZPositionSearchResults {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public string SearchToken;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public int MinResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
    public int MaxResults;
    
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
    public string WaitTime;
    
    public GetPTZPositionSearchResults() {
    }
    
    public GetPTZPositionSearchResults(string searchToken, int minResults, int maxResults, string waitTime) {
        this.SearchToken = searchToken;
        this.MinResults = minResults;
        this.MaxResults = maxResults;
        this.WaitTime = waitTime;
    }
}

/// <remarks/>
[System.ServiceModel.MessageContractAttribute(WrapperName="GetPTZPositionSearchResultsResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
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
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.ServiceModel.MessageContractAttribute(WrapperName="FindMetadata", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class FindMetadata {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public System.DateTime StartTime;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public System.DateTime EndTime;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
    public MideDor.OnvifRecordingSearch.SearchScope Scope;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
    public MideDor.OnvifRecordingSearch.MetadataFilter MetadataFilter;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=4)]
    public int MaxResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=5)]
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    public string Timeout;
    
    public FindMetadata() {
    }
    
    public FindMetadata(System.DateTime startTime, System.DateTime endTime, MideDor.OnvifRecordingSearch.SearchScope scope, MideDor.OnvifRecordingSearch.MetadataFilter metadataFilter, int maxResults, string timeout) {
        this.StartTime = startTime;
        this.EndTime = endTime;
        this.Scope = scope;
        this.MetadataFilter = metadataFilter;
        this.MaxResults = maxResults;
        this.Timeout = timeout;
    }
}

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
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
[System.ServiceModel.MessageContractAttribute(WrapperName="GetMetadataSearchResults", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class GetMetadataSearchResults {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public string SearchToken;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=1)]
    public int MinResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=2)]
    public int MaxResults;
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=3)]
    [System.Xml.Serialization.XmlElementAttribute(DataType="duration")]
    public string WaitTime;
    
    public GetMetadataSearchResults() {
    }
    
    public GetMetadataSearchResults(string searchToken, int minResults, int maxResults, string waitTime) {
        this.SearchToken = searchToken;
        this.MinResults = minResults;
        this.MaxResults = maxResults;
        this.WaitTime = waitTime;
    }
}

/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.MessageContractAttribute(WrapperName="GetMetadataSearchResultsResponse", WrapperNamespace="http://www.onvif.org/ver10/search/wsdl", IsWrapped=true)]
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
public class GetMetadataSearchResultsResponse {
    
    [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", Order=0)]
    public MideDor.OnvifRecordingSearch.FindMetadataResultList ResultList;
    
    public GetMetadataSearchResultsResponse() {
    }
    
    public GetMetadataSearchResultsResponse(MideDor.OnvifRecordingSearch.FindMetadataResultList resultList) {
        this.ResultList = resultList;
    }
}
