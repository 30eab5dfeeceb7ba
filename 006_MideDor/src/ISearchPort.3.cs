[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", ConfigurationName="OnvifRecordingSearch.SearchPort")]
public interface ISearchPort {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetServiceCapabilities", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="Capabilities")]
    MideDor.OnvifRecordingSearch.Capabilities GetServiceCapabilities();

    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetRecordingSummary", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="Summary")]
    MideDor.OnvifRecordingSearch.RecordingSummary GetRecordingSummary();

    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetRecordingInformation", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="RecordingInformation")]
    MideDor.OnvifRecordingSearch.RecordingInformation GetRecordingInformation(string RecordingToken);

    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetMediaAttributes", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="MediaAttributes")]
    GetMediaAttributesResponse GetMediaAttributes(GetMediaAttributesRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindRecordings", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindRecordingsResponse FindRecordings(FindRecordingsRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetRecordingSearchResults", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetRecordingSearchResultsResponse GetRecordingSearchResults(GetRecordingSearchResultsRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindEvents", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindEventsResponse FindEvents(FindEventsRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetEventSearchResults", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetEventSearchResultsResponse GetEventSearchResults(GetEventSearchResultsRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindPTZPosition", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindPTZPositionResponse FindPTZPosition(FindPTZPositionRequest request);

    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetPTZPositionSearchResults", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetPTZPositionSearchResultsResponse GetPTZPositionSearchResults(GetPTZPositionSearchResultsRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetSearchState", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="State")]
    MideDor.OnvifRecordingSearch.SearchState GetSearchState(string SearchToken);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/EndSearch", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="Endpoint")]
    System.DateTime EndSearch(string SearchToken);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindMetadata", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindMetadataResponse FindMetadata(FindMetadataRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetMetadataSearchResults", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetMetadataSearchResultsResponseMessage GetMetadataSearchResults(GetMetadataSearchResultsRequest request);
}
