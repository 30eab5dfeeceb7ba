[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", ConfigurationName="OnvifRecordingSearch.SearchPort")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface ISearchPortService
{
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetServiceCapabilities", ReplyAction="*")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="Capabilities")]
    MideDor.OnvifRecordingSearch.Capabilities GetServiceCapabilities();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetRecordingSummary", ReplyAction="*")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="Summary")]
    MideDor.OnvifRecordingSearch.RecordingSummary GetRecordingSummary();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetRecordingInformation", ReplyAction="*")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="RecordingInformation")]
    MideDor.OnvifRecordingSearch.RecordingInformation GetRecordingInformation(string RecordingToken);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetMediaAttributes", ReplyAction="*")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="MediaAttributes")]
    GetMediaAttributesResponse GetMediaAttributes(GetMediaAttributesRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindRecordings", ReplyAction="*")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindRecordingsResponse FindRecordings(FindRecordingsRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetRecordingSearchResults", ReplyAction="*")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetRecordingSearchResultsResponse GetRecordingSearchResults(GetRecordingSearchResultsRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindEvents", ReplyAction="*")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindEventsResponse FindEvents(FindEventsRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetEventSearchResults", ReplyAction="*")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetEventSearchResultsResponse GetEventSearchResults(GetEventSearchResultsRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindPTZPosition", ReplyAction="*")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindPtzPositionResponse FindPTZPosition(FindPtzPositionRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetPTZPositionSearchResults", ReplyAction="*")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetPtzPositionSearchResultsResponse GetPTZPositionSearchResults(GetPtzPositionSearchResultsRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetSearchState", ReplyAction="*")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="State")]
    MideDor.OnvifRecordingSearch.SearchState GetSearchState(string SearchToken);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/EndSearch", ReplyAction="*")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="Endpoint")]
    System.DateTime EndSearch(string SearchToken);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindMetadata", ReplyAction="*")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindMetadataResponse FindMetadata(FindMetadataRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetMetadataSearchResults", ReplyAction="*")]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetMetadataSearchResultsResponse GetMetadataSearchResults(GetMetadataSearchResultsRequest request);
}
