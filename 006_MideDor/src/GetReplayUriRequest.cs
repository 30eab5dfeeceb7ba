using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.Xml.Serialization;
using MideDor.OnvifReplay;
using MideDor.OnvifRecordingSearch;
using StreamSetup = Gardalor.ClientServer.Onvif.ServiceReferences.Schema.StreamSetup;

[MessageContract(WrapperName = "GetReplayUri", WrapperNamespace = "http://www.onvif.org/ver10/replay/wsdl", IsWrapped = true)]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[DebuggerStepThrough]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class GetReplayUriRequest
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/replay/wsdl", Order = 0, Name = "StreamSetup")]
    public StreamSetup StreamSetup;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/replay/wsdl", Order = 1, Name = "RecordingToken")]
    public string RecordingToken;

    public GetReplayUriRequest()
    { }

    public GetReplayUriRequest(StreamSetup streamSetup, string recordingToken)
    {
        StreamSetup = streamSetup;
        RecordingToken = recordingToken;
    }
}

[MessageContract(WrapperName = "GetReplayUriResponse", WrapperNamespace = "http://www.onvif.org/ver10/replay/wsdl", IsWrapped = true)]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[DebuggerStepThrough]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class GetReplayUriResponse
{
    [XmlElement("Uri", DataType = "anyURI")]
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/replay/wsdl", Order = 0, Name = "Uri")]
    public string Uri;

    public GetReplayUriResponse()
    { }

    public GetReplayUriResponse(string uri)
    {
        Uri = uri;
    }
}

[DebuggerStepThrough]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[MessageContract(WrapperName = "GetMediaAttributes", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
public class GetMediaAttributesRequest
{
    [XmlElement("RecordingTokens")]
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0)]
    public string[] RecordingTokens;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 1)]
    public DateTime AttributesTime;

    public GetMediaAttributesRequest()
    { }

    public GetMediaAttributesRequest(string[] recordingTokens, DateTime attributesTime)
    {
        RecordingTokens = recordingTokens;
        AttributesTime = attributesTime;
    }
}

[DebuggerStepThrough]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[MessageContract(WrapperName = "GetMediaAttributesResponse", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class GetMediaAttributesResponse
{
    [XmlElement("MediaAttributes")]
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0)]
    public MediaAttributes[] MediaAttributes;

    public GetMediaAttributesResponse()
    { }

    public GetMediaAttributesResponse(MediaAttributes[] mediaAttributes)
    {
        MediaAttributes = mediaAttributes;
    }
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
[DebuggerStepThrough]
[MessageContract(WrapperName = "FindRecordings", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
public class FindRecordingsRequest
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0, Name = "Scope")]
    public SearchScope Scope;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 1, Name = "MaxMatches")]
    public int MaxMatches;

    [XmlElement(DataType = "duration")]
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 2, Name = "KeepAliveTime")]
    public string KeepAliveTime;

    public FindRecordingsRequest()
    { }

    public FindRecordingsRequest(SearchScope scope, int maxMatches, string keepAliveTime)
    {
        Scope = scope;
        MaxMatches = maxMatches;
        KeepAliveTime = keepAliveTime;
    }
}

[MessageContract(WrapperName = "FindRecordingsResponse", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
[DebuggerStepThrough]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class FindRecordingsResponse
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0, Name = "SearchToken")]
    public string SearchToken;

    public FindRecordingsResponse()
    { }

    public FindRecordingsResponse(string searchToken)
    {
        SearchToken = searchToken;
    }
}

[DebuggerStepThrough]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[MessageContract(WrapperName = "GetRecordingSearchResults", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
public class GetRecordingSearchResultsRequest
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0, Name = "SearchToken")]
    public string SearchToken;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 1, Name = "MinResults")]
    public int MinResults;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 2, Name = "MaxResults")]
    public int MaxResults;

    [XmlElement(DataType = "duration")]
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 3, Name = "WaitTime")]
    public string WaitTime;

    public GetRecordingSearchResultsRequest()
    { }

    public GetRecordingSearchResultsRequest(string searchToken, int minResults, int maxResults, string waitTime)
    {
        SearchToken = searchToken;
        MinResults = minResults;
        MaxResults = maxResults;
        WaitTime = waitTime;
    }
}

[DebuggerStepThrough]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
[MessageContract(WrapperName = "GetRecordingSearchResultsResponse", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
public class GetRecordingSearchResultsResponse
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0, Name = "ResultList")]
    public FindRecordingResultList ResultList;

    public GetRecordingSearchResultsResponse()
    { }

    public GetRecordingSearchResultsResponse(FindRecordingResultList resultList)
    {
        ResultList = resultList;
    }
}

[DebuggerStepThrough]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
[MessageContract(WrapperName = "FindEvents", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
[EditorBrowsable(EditorBrowsableState.Advanced)]
public class FindEventsRequest
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0, Name = "StartPoint")]
    public DateTime StartPoint;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 1, Name = "EndPoint")]
    public DateTime EndPoint;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 2, Name = "Scope")]
    public SearchScope Scope;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 3, Name = "SearchFilter")]
    public MideDor.OnvifRecordingSearch.EventFilter SearchFilter;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 4, Name = "IncludeStartState")]
    public bool IncludeStartState;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 5, Name = "MaxMatches")]
    public int MaxMatches;

    [XmlElement(DataType = "duration")]
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 6, Name = "KeepAliveTime")]
    public string KeepAliveTime;

    public FindEventsRequest()
    { }

    public FindEventsRequest(DateTime startPoint, DateTime endPoint, SearchScope scope, MideDor.OnvifRecordingSearch.EventFilter searchFilter, bool includeStartState, int maxMatches, string keepAliveTime)
    {
        StartPoint = startPoint;
        EndPoint = endPoint;
        Scope = scope;
        SearchFilter = searchFilter;
        IncludeStartState = includeStartState;
        MaxMatches = maxMatches;
        KeepAliveTime = keepAliveTime;
    }
}

[DebuggerStepThrough]
[MessageContract(WrapperName = "FindEventsResponse", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class FindEventsResponse
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0, Name = "SearchToken")]
    public string SearchToken;

    public FindEventsResponse()
    { }

    public FindEventsResponse(string searchToken)
    {
        SearchToken = searchToken;
    }
}

[DebuggerStepThrough]
[MessageContract(WrapperName = "GetEventSearchResults", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
[EditorBrowsable(EditorBrowsableState.Advanced)]
public class GetEventSearchResultsRequest
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0, Name = "SearchToken")]
    public string SearchToken;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 1, Name = "MinResults")]
    public int MinResults;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 2, Name = "MaxResults")]
    public int MaxResults;

    [XmlElement(DataType = "duration")]
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 3, Name = "WaitTime")]
    public string WaitTime;

    public GetEventSearchResultsRequest()
    { }

    public GetEventSearchResultsRequest(string searchToken, int minResults, int maxResults, string waitTime)
    {
        SearchToken = searchToken;
        MinResults = minResults;
        MaxResults = maxResults;
        WaitTime = waitTime;
    }
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
[DebuggerStepThrough]
[MessageContract(WrapperName = "GetEventSearchResultsResponse", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
public class GetEventSearchResultsResponse
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0, Name = "ResultList")]
    public FindEventResultList ResultList;

    public GetEventSearchResultsResponse()
    { }

    public GetEventSearchResultsResponse(FindEventResultList resultList)
    {
        ResultList = resultList;
    }
}

[MessageContract(WrapperName = "FindPTZPosition", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
[DebuggerStepThrough]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class FindPtzPositionRequest
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0)]
    public DateTime StartPoint;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 1)]
    public DateTime EndPoint;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 2)]
    public SearchScope Scope;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 3)]
    public PTZPositionFilter PositionFilter;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 4)]
    public int MaxMatches;

    [XmlElement(DataType = "duration")]
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 5)]
    public string KeepAliveTime;

    public FindPtzPositionRequest()
    { }

    public FindPtzPositionRequest(DateTime startPoint, DateTime endPoint, SearchScope scope, PTZPositionFilter positionFilter, int maxMatches, string keepAliveTime)
    {
        StartPoint = startPoint;
        EndPoint = endPoint;
        Scope = scope;
        PositionFilter = positionFilter;
        MaxMatches = maxMatches;
        KeepAliveTime = keepAliveTime;
    }
}

[MessageContract(WrapperName = "FindPTZPositionResponse", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
[DebuggerStepThrough]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class FindPtzPositionResponse
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0)]
    public string SearchToken;

    public FindPtzPositionResponse()
    { }

    public FindPtzPositionResponse(string searchToken)
    {
        SearchToken = searchToken;
    }
}

[MessageContract(WrapperName = "GetPTZPositionSearchResults", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
[DebuggerStepThrough]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class GetPtzPositionSearchResultsRequest
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0)]
    public string SearchToken;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 1)]
    public int MinResults;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 2)]
    public int MaxResults;

    [XmlElement(DataType = "duration")]
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 3)]
    public string WaitTime;

    public GetPtzPositionSearchResultsRequest()
    { }

    public GetPtzPositionSearchResultsRequest(string searchToken, int minResults, int maxResults, string waitTime)
    {
        SearchToken = searchToken;
        MinResults = minResults;
        MaxResults = maxResults;
        WaitTime = waitTime;
    }
}

[MessageContract(WrapperName = "GetPTZPositionSearchResultsResponse", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[DebuggerStepThrough]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
public class GetPtzPositionSearchResultsResponse
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0)]
    public FindPTZPositionResultList ResultList;

    public GetPtzPositionSearchResultsResponse()
    { }

    public GetPtzPositionSearchResultsResponse(FindPTZPositionResultList resultList)
    {
        ResultList = resultList;
    }
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
[DebuggerStepThrough]
[MessageContract(WrapperName = "FindMetadata", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
public class FindMetadataRequest
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0)]
    public DateTime StartPoint;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 1)]
    public DateTime EndPoint;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 2)]
    public SearchScope Scope;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 3)]
    public MetadataFilter MetadataFilter;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 4)]
    public int MaxMatches;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 5)]
    [XmlElement(DataType = "duration")]
    public string KeepAliveTime;

    public FindMetadataRequest()
    { }

    public FindMetadataRequest(DateTime startPoint, DateTime endPoint, SearchScope scope, MetadataFilter metadataFilter, int maxMatches, string keepAliveTime)
    {
        StartPoint = startPoint;
        EndPoint = endPoint;
        Scope = scope;
        MetadataFilter = metadataFilter;
        MaxMatches = maxMatches;
        KeepAliveTime = keepAliveTime;
    }
}

[EditorBrowsable(EditorBrowsableState.Advanced)]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
[DebuggerStepThrough]
[MessageContract(WrapperName = "FindMetadataResponse", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
public class FindMetadataResponse
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0)]
    public string SearchToken;

    public FindMetadataResponse()
    { }

    public FindMetadataResponse(string searchToken)
    {
        SearchToken = searchToken;
    }
}

[GeneratedCode("System.ServiceModel", "4.0.0.0")]
[EditorBrowsable(EditorBrowsableState.Advanced)]
[DebuggerStepThrough]
[MessageContract(WrapperName = "GetMetadataSearchResults", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
public class GetMetadataSearchResultsRequest
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0)]
    public string SearchToken;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 1)]
    public int MinResults;

    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 2)]
    public int MaxResults;

    [XmlElement(DataType = "duration")]
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 3)]
    public string WaitTime;

    public GetMetadataSearchResultsRequest()
    { }

    public GetMetadataSearchResultsRequest(string searchToken, int minResults, int maxResults, string waitTime)
    {
        SearchToken = searchToken;
        MinResults = minResults;
        MaxResults = maxResults;
        WaitTime = waitTime;
    }
}

// The answer to GetMetadataSearchResults, as the out Recordingsearch.cs gives it; the search contract
// (ISearchPortService.2.cs) names it.
[MessageContract(WrapperName = "GetMetadataSearchResultsResponse", WrapperNamespace = "http://www.onvif.org/ver10/search/wsdl", IsWrapped = true)]
public class GetMetadataSearchResultsResponse
{
    [MessageBodyMember(Namespace = "http://www.onvif.org/ver10/search/wsdl", Order = 0)]
    public FindMetadataResultList ResultList;
}
