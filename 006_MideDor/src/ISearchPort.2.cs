[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", ConfigurationName="OnvifRecordingSearch.SearchPort")]
public interface ISearchPort {
    
    // CODEGEN: Generating message contract since the wrapper element name (GetServiceCapabilities) of message GetServiceCapabilities does not match the default value (GetServiceCapabilitiesRequest)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetServiceCapabilities", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="Capabilities")]
    MideDor.OnvifRecordingSearch.Capabilities GetServiceCapabilities();
    
    // CODEGEN: Generating message contract since the wrapper element name (GetRecordingSummary) of message GetRecordingSummary does not match the default value (GetRecordingSummaryRequest)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetRecordingSummary", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="Summary")]
    MideDor.OnvifRecordingSearch.RecordingSummary GetRecordingSummary();
    
    // CODEGEN: Generating message contract since the wrapper element name (GetRecordingInformation) of message GetRecordingInformation does not match the default value (GetRecordingInformationRequest)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetRecordingInformation", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="RecordingInformation")]
    MideDor.OnvifRecordingSearch.RecordingInformation GetRecordingInformation(string RecordingToken);
    
    // CODEGEN: Generating message contract since the wrapper element name (GetMediaAttributes) of message GetMediaAttributes does not match the default value (GetMediaAttributesRequest)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetMediaAttributes", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="MediaAttributes")]
    GetMediaAttributesResponse GetMediaAttributes(GetMediaAttributesRequest request);
    
    // CODEGEN: Generating message contract since the wrapper element name (FindRecordings) of message FindRecordings does not match the default value (FindRecordingsRequest)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindRecordings", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindRecordingsResponse FindRecordings(FindRecordingsRequest request);
    
    // CODEGEN: Generating message contract since the wrapper element name (GetRecordingSearchResults) of message GetRecordingSearchResults does not match the default value (GetRecordingSearchResultsRequest)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetRecordingSearchResults", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetRecordingSearchResultsResponse GetRecordingSearchResults(GetRecordingSearchResultsRequest request);
    
    // CODEGEN: Generating message contract since the wrapper element name (FindEvents) of message FindEvents does not match the default value (FindEventsRequest)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindEvents", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindEventsResponse FindEvents(FindEventsRequest request);
    
    // CODEGEN: Generating message contract since the wrapper element name (GetEventSearchResults) of message GetEventSearchResults does not match the default value (GetEventSearchResultsRequest)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetEventSearchResults", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetEventSearchResultsResponse GetEventSearchResults(GetEventSearchResultsRequest request);
    
    // CODEGEN: Generating message contract since the wrapper element name (FindPTZPosition) of message FindPTZPosition does not match the default value (FindPTZPositionRequest)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindPTZPosition", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindPTZPositionResponse FindPTZPosition(FindPTZPositionRequest request);
    
    // CODEGEN: Generating message contract since the wrapper element name (GetPTZPositionSearchResults) of message GetPTZPositionSearchResults does not match the default value (GetPTZPositionSearchResultsRequest)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetPTZPositionSearchResults", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetPTZPositionSearchResultsResponse GetPTZPositionSearchResults(GetPTZPositionSearchResultsRequest request);
    
    // CODEGEN: Generating message contract since the wrapper element name (GetSearchState) of message GetSearchState does not match the default value (GetSearchStateRequest)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetSearchState", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="State")]
    MideDor.OnvifRecordingSearch.SearchState GetSearchState(string SearchToken);
    
    // CODEGEN: Generating message contract since the wrapper element name (EndSearch) of message EndSearch does not match the default value (EndSearchRequest)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/EndSearch", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="Endpoint")]
    System.DateTime EndSearch(string SearchToken);
    
    // CODEGEN: Generating message contract since the wrapper element name (FindMetadata) of message FindMetadata does not match the default value (FindMetadataRequest)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindMetadata", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindMetadataResponse FindMetadata(FindMetadataRequest request);
    
    // CODEGEN: Generating message contract since the wrapper element name (GetMetadataSearchResults) of message GetMetadataSearchResults does not match the default value (GetMetadataSearchResultsRequest)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetMetadataSearchResults", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetMetadataSearchResultsResponse GetMetadataSearchResults(GetMetadataSearchResultsRequest request);
}
