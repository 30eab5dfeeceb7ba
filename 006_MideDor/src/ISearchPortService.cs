using System;
using System.ServiceModel;
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/search/wsdl", ConfigurationName="OnvifRecordingSearch.SearchPort")]
public interface ISearchPortService
{
    
    // CODEGEN: Generating message contract since the operation GetServiceCapabilities is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetServiceCapabilities", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="Capabilities")]
    MideDor.OnvifRecordingSearch.Capabilities GetServiceCapabilities();
    
    // CODEGEN: Generating message contract since the operation GetRecordingSummary is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetRecordingSummary", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="Summary")]
    MideDor.OnvifRecordingSearch.RecordingSummary GetRecordingSummary();
    
    // CODEGEN: Generating message contract since the operation GetRecordingInformation is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetRecordingInformation", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="RecordingInformation")]
    MideDor.OnvifRecordingSearch.RecordingInformation GetRecordingInformation(string RecordingToken);
    
    // CODEGEN: Generating message contract since the operation GetMediaAttributes is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetMediaAttributes", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="MediaAttributes")]
    GetMediaAttributesResponse GetMediaAttributes(GetMediaAttributesRequest request);
    
    // CODEGEN: Generating message contract since the operation FindRecordings is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindRecordings", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindRecordingsResponse FindRecordings(FindRecordingsRequest request);
    
    // CODEGEN: Generating message contract since the operation GetRecordingSearchResults is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetRecordingSearchResults", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetRecordingSearchResultsResponse GetRecordingSearchResults(GetRecordingSearchResultsRequest request);
    
    // CODEGEN: Generating message contract since the operation FindEvents is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindEvents", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindEventsResponse FindEvents(FindEventsRequest request);
    
    // CODEGEN: Generating message contract since the operation GetEventSearchResults is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetEventSearchResults", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetEventSearchResultsResponse GetEventSearchResults(GetEventSearchResults request);
    
    // CODEGEN: Generating message contract since the operation FindPTZPosition is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindPTZPosition", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindPTZPositionResponse FindPTZPosition(FindPTZPosition request);
    
    // CODEGEN: Generating message contract since the operation GetPTZPositionSearchResults is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetPTZPositionSearchResults", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetPTZPositionSearchResultsResponse GetPTZPositionSearchResults(GetPTZPositionSearchResults request);
    
    // CODEGEN: Generating message contract since the operation GetSearchState is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetSearchState", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="State")]
    MideDor.OnvifRecordingSearch.SearchState GetSearchState(string SearchToken);
    
    // CODEGEN: Generating message contract since the operation EndSearch is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/EndSearch", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="Endpoint")]
    System.DateTime EndSearch(string SearchToken);
    
    // CODEGEN: Generating message contract since the operation FindMetadata is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/FindMetadata", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="SearchToken")]
    FindMetadataResponse FindMetadata(FindMetadata request);
    
    // CODEGEN: Generating message contract since the operation GetMetadataSearchResults is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/search/wsdl/GetMetadataSearchResults", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownType(typeof(MideDor.OnvifRecordingSearch.FilterType))]
    [return: System.ServiceModel.MessageParameterAttribute(Name="ResultList")]
    GetMetadataSearchResultsResponse GetMetadataSearchResults(GetMetadataSearchResults request);
}
