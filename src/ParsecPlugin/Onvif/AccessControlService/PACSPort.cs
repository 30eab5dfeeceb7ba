#pragma warning disable 1591

namespace ParsecPlugin.Onvif.AccessControlService {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/accesscontrol/wsdl", ConfigurationName="Onvif.AccessControlSe"+
        "rvice.PACSPort")]
    public interface PACSPort {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetServiceCapabilities", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Capabilities")]
        ParsecPlugin.Onvif.AccessControlService.ServiceCapabilities GetServiceCapabilities();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetServiceCapabilities", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Capabilities")]
        System.Threading.Tasks.Task<ParsecPlugin.Onvif.AccessControlService.ServiceCapabilities> GetServiceCapabilitiesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAccessPointInfo", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="AccessPointInfo")]
        ParsecPlugin.Onvif.AccessControlService.GetAccessPointInfoResponse GetAccessPointInfo(ParsecPlugin.Onvif.AccessControlService.GetAccessPointInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAccessPointInfo", ReplyAction="*")]
        System.Threading.Tasks.Task<ParsecPlugin.Onvif.AccessControlService.GetAccessPointInfoResponse> GetAccessPointInfoAsync(ParsecPlugin.Onvif.AccessControlService.GetAccessPointInfoRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (GetAccessPointInfoListResponse) of message GetAccessPointInfoListResponse does not match the default value (GetAccessPointInfoList)
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAccessPointInfoList", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ParsecPlugin.Onvif.AccessControlService.GetAccessPointInfoListResponse GetAccessPointInfoList(ParsecPlugin.Onvif.AccessControlService.GetAccessPointInfoListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAccessPointInfoList", ReplyAction="*")]
        System.Threading.Tasks.Task<ParsecPlugin.Onvif.AccessControlService.GetAccessPointInfoListResponse> GetAccessPointInfoListAsync(ParsecPlugin.Onvif.AccessControlService.GetAccessPointInfoListRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (GetAccessPointsResponse) of message GetAccessPointsResponse does not match the default value (GetAccessPoints)
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAccessPoints", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="AccessPoint")]
        ParsecPlugin.Onvif.AccessControlService.GetAccessPointsResponse GetAccessPoints(ParsecPlugin.Onvif.AccessControlService.GetAccessPointsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAccessPoints", ReplyAction="*")]
        System.Threading.Tasks.Task<ParsecPlugin.Onvif.AccessControlService.GetAccessPointsResponse> GetAccessPointsAsync(ParsecPlugin.Onvif.AccessControlService.GetAccessPointsRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (GetAccessPointListResponse) of message GetAccessPointListResponse does not match the default value (GetAccessPointList)
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAccessPointList", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ParsecPlugin.Onvif.AccessControlService.GetAccessPointListResponse GetAccessPointList(ParsecPlugin.Onvif.AccessControlService.GetAccessPointListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAccessPointList", ReplyAction="*")]
        System.Threading.Tasks.Task<ParsecPlugin.Onvif.AccessControlService.GetAccessPointListResponse> GetAccessPointListAsync(ParsecPlugin.Onvif.AccessControlService.GetAccessPointListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/CreateAccessPoint", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Token")]
        string CreateAccessPoint(ParsecPlugin.Onvif.AccessControlService.AccessPoint AccessPoint);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/CreateAccessPoint", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Token")]
        System.Threading.Tasks.Task<string> CreateAccessPointAsync(ParsecPlugin.Onvif.AccessControlService.AccessPoint AccessPoint);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/SetAccessPoint", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetAccessPoint(ParsecPlugin.Onvif.AccessControlService.AccessPoint AccessPoint);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/SetAccessPoint", ReplyAction="*")]
        System.Threading.Tasks.Task SetAccessPointAsync(ParsecPlugin.Onvif.AccessControlService.AccessPoint AccessPoint);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/ModifyAccessPoint", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void ModifyAccessPoint(ParsecPlugin.Onvif.AccessControlService.AccessPoint AccessPoint);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/ModifyAccessPoint", ReplyAction="*")]
        System.Threading.Tasks.Task ModifyAccessPointAsync(ParsecPlugin.Onvif.AccessControlService.AccessPoint AccessPoint);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/DeleteAccessPoint", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void DeleteAccessPoint(string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/DeleteAccessPoint", ReplyAction="*")]
        System.Threading.Tasks.Task DeleteAccessPointAsync(string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/SetAccessPointAuthenticationProfile", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetAccessPointAuthenticationProfile(string Token, string AuthenticationProfileToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/SetAccessPointAuthenticationProfile", ReplyAction="*")]
        System.Threading.Tasks.Task SetAccessPointAuthenticationProfileAsync(string Token, string AuthenticationProfileToken);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/DeleteAccessPointAuthenticationProfile", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void DeleteAccessPointAuthenticationProfile(string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/DeleteAccessPointAuthenticationProfile", ReplyAction="*")]
        System.Threading.Tasks.Task DeleteAccessPointAuthenticationProfileAsync(string Token);
        
        // CODEGEN: Generating message contract since the wrapper name (GetAreaInfoResponse) of message GetAreaInfoResponse does not match the default value (GetAreaInfo)
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAreaInfo", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="AreaInfo")]
        ParsecPlugin.Onvif.AccessControlService.GetAreaInfoResponse GetAreaInfo(ParsecPlugin.Onvif.AccessControlService.GetAreaInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAreaInfo", ReplyAction="*")]
        System.Threading.Tasks.Task<ParsecPlugin.Onvif.AccessControlService.GetAreaInfoResponse> GetAreaInfoAsync(ParsecPlugin.Onvif.AccessControlService.GetAreaInfoRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (GetAreaInfoListResponse) of message GetAreaInfoListResponse does not match the default value (GetAreaInfoList)
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAreaInfoList", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ParsecPlugin.Onvif.AccessControlService.GetAreaInfoListResponse GetAreaInfoList(ParsecPlugin.Onvif.AccessControlService.GetAreaInfoListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAreaInfoList", ReplyAction="*")]
        System.Threading.Tasks.Task<ParsecPlugin.Onvif.AccessControlService.GetAreaInfoListResponse> GetAreaInfoListAsync(ParsecPlugin.Onvif.AccessControlService.GetAreaInfoListRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (GetAreasResponse) of message GetAreasResponse does not match the default value (GetAreas)
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAreas", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Area")]
        ParsecPlugin.Onvif.AccessControlService.GetAreasResponse GetAreas(ParsecPlugin.Onvif.AccessControlService.GetAreasRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAreas", ReplyAction="*")]
        System.Threading.Tasks.Task<ParsecPlugin.Onvif.AccessControlService.GetAreasResponse> GetAreasAsync(ParsecPlugin.Onvif.AccessControlService.GetAreasRequest request);
        
        // CODEGEN: Generating message contract since the wrapper name (GetAreaListResponse) of message GetAreaListResponse does not match the default value (GetAreaList)
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAreaList", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ParsecPlugin.Onvif.AccessControlService.GetAreaListResponse GetAreaList(ParsecPlugin.Onvif.AccessControlService.GetAreaListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAreaList", ReplyAction="*")]
        System.Threading.Tasks.Task<ParsecPlugin.Onvif.AccessControlService.GetAreaListResponse> GetAreaListAsync(ParsecPlugin.Onvif.AccessControlService.GetAreaListRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/CreateArea", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Token")]
        string CreateArea(ParsecPlugin.Onvif.AccessControlService.Area Area);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/CreateArea", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="Token")]
        System.Threading.Tasks.Task<string> CreateAreaAsync(ParsecPlugin.Onvif.AccessControlService.Area Area);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/SetArea", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetArea(ParsecPlugin.Onvif.AccessControlService.Area Area);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/SetArea", ReplyAction="*")]
        System.Threading.Tasks.Task SetAreaAsync(ParsecPlugin.Onvif.AccessControlService.Area Area);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/ModifyArea", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void ModifyArea(ParsecPlugin.Onvif.AccessControlService.Area Area);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/ModifyArea", ReplyAction="*")]
        System.Threading.Tasks.Task ModifyAreaAsync(ParsecPlugin.Onvif.AccessControlService.Area Area);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/DeleteArea", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void DeleteArea(string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/DeleteArea", ReplyAction="*")]
        System.Threading.Tasks.Task DeleteAreaAsync(string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAccessPointState", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="AccessPointState")]
        ParsecPlugin.Onvif.AccessControlService.AccessPointState GetAccessPointState(string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/GetAccessPointState", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="AccessPointState")]
        System.Threading.Tasks.Task<ParsecPlugin.Onvif.AccessControlService.AccessPointState> GetAccessPointStateAsync(string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/EnableAccessPoint", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void EnableAccessPoint(string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/EnableAccessPoint", ReplyAction="*")]
        System.Threading.Tasks.Task EnableAccessPointAsync(string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/DisableAccessPoint", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void DisableAccessPoint(string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/DisableAccessPoint", ReplyAction="*")]
        System.Threading.Tasks.Task DisableAccessPointAsync(string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/ExternalAuthorization", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void ExternalAuthorization(string AccessPointToken, string CredentialToken, string Reason, ParsecPlugin.Onvif.AccessControlService.Decision Decision);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/ExternalAuthorization", ReplyAction="*")]
        System.Threading.Tasks.Task ExternalAuthorizationAsync(string AccessPointToken, string CredentialToken, string Reason, ParsecPlugin.Onvif.AccessControlService.Decision Decision);
        
        // CODEGEN: Generating message contract since the wrapper name (FeedbackResponse) of message FeedbackResponse does not match the default value (Feedback)
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/Feedback", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(DataEntity))]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ParsecPlugin.Onvif.AccessControlService.FeedbackResponse Feedback(ParsecPlugin.Onvif.AccessControlService.FeedbackRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/accesscontrol/wsdl/Feedback", ReplyAction="*")]
        System.Threading.Tasks.Task<ParsecPlugin.Onvif.AccessControlService.FeedbackResponse> FeedbackAsync(ParsecPlugin.Onvif.AccessControlService.FeedbackRequest request);
    }
}
#pragma warning restore 1591
