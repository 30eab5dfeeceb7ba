using System.ServiceModel;
using System.Xml.Serialization;

// The ONVIF device management contract (http://www.onvif.org/ver10/device/wsdl) that DeviceManagementService
// implements, its messages and the schema types it hands out, with the members the service sets.
namespace Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement
{
    [ServiceContract(Namespace = DeviceNs.Wsdl, Name = "Device", ConfigurationName = "Device")]
    internal interface IDevice
    {
        [OperationContract(Action = DeviceNs.Wsdl + "/GetDeviceInformation"), XmlSerializerFormat]
        GetDeviceInformationResponse GetDeviceInformation(GetDeviceInformationRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetSystemDateAndTime"), XmlSerializerFormat]
        [return: MessageParameter(Name = "SystemDateAndTime")]
        SystemDateTime GetSystemDateAndTime();

        [OperationContract(Action = DeviceNs.Wsdl + "/GetScopes"), XmlSerializerFormat]
        GetScopesResponse GetScopes(GetScopesRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetCapabilities"), XmlSerializerFormat]
        GetCapabilitiesResponse GetCapabilities(GetCapabilitiesRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetNetworkInterfaces"), XmlSerializerFormat]
        GetNetworkInterfacesResponse GetNetworkInterfaces(GetNetworkInterfacesRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetServices"), XmlSerializerFormat]
        GetServicesResponse GetServices(GetServicesRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetDNS"), XmlSerializerFormat]
        [return: MessageParameter(Name = "DNSInformation")]
        DNSInformation GetDNS();

        [OperationContract(Action = DeviceNs.Wsdl + "/GetServiceCapabilities"), XmlSerializerFormat]
        [return: MessageParameter(Name = "Capabilities")]
        DeviceServiceCapabilities GetServiceCapabilities();

        [OperationContract(Action = DeviceNs.Wsdl + "/SetSystemDateAndTime"), XmlSerializerFormat]
        void SetSystemDateAndTime(SetDateTimeType DateTimeType, bool DaylightSavings, TimeZone TimeZone, DateTime UTCDateTime);

        [OperationContract(Action = DeviceNs.Wsdl + "/SetSystemFactoryDefault"), XmlSerializerFormat]
        void SetSystemFactoryDefault(FactoryDefaultType FactoryDefault);

        [OperationContract(Action = DeviceNs.Wsdl + "/UpgradeSystemFirmware"), XmlSerializerFormat]
        [return: MessageParameter(Name = "Message")]
        string UpgradeSystemFirmware(AttachmentData Firmware);

        [OperationContract(Action = DeviceNs.Wsdl + "/SystemReboot"), XmlSerializerFormat]
        [return: MessageParameter(Name = "Message")]
        string SystemReboot();

        [OperationContract(Action = DeviceNs.Wsdl + "/RestoreSystem"), XmlSerializerFormat]
        RestoreSystemResponse RestoreSystem(RestoreSystemRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetSystemBackup"), XmlSerializerFormat]
        GetSystemBackupResponse GetSystemBackup(GetSystemBackupRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetSystemLog"), XmlSerializerFormat]
        [return: MessageParameter(Name = "SystemLog")]
        SystemLog GetSystemLog(SystemLogType LogType);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetSystemSupportInformation"), XmlSerializerFormat]
        [return: MessageParameter(Name = "SupportInformation")]
        SupportInformation GetSystemSupportInformation();

        [OperationContract(Action = DeviceNs.Wsdl + "/SetScopes"), XmlSerializerFormat]
        SetScopesResponse SetScopes(SetScopesRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/AddScopes"), XmlSerializerFormat]
        AddScopesResponse AddScopes(AddScopesRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/RemoveScopes"), XmlSerializerFormat]
        RemoveScopesResponse RemoveScopes(RemoveScopesRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetDiscoveryMode"), XmlSerializerFormat]
        [return: MessageParameter(Name = "DiscoveryMode")]
        DiscoveryMode GetDiscoveryMode();

        [OperationContract(Action = DeviceNs.Wsdl + "/SetDiscoveryMode"), XmlSerializerFormat]
        void SetDiscoveryMode(DiscoveryMode DiscoveryMode);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetRemoteDiscoveryMode"), XmlSerializerFormat]
        [return: MessageParameter(Name = "RemoteDiscoveryMode")]
        DiscoveryMode GetRemoteDiscoveryMode();

        [OperationContract(Action = DeviceNs.Wsdl + "/SetRemoteDiscoveryMode"), XmlSerializerFormat]
        void SetRemoteDiscoveryMode(DiscoveryMode RemoteDiscoveryMode);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetDPAddresses"), XmlSerializerFormat]
        GetDPAddressesResponse GetDPAddresses(GetDPAddressesRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/SetDPAddresses"), XmlSerializerFormat]
        SetDPAddressesResponse SetDPAddresses(SetDPAddressesRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetEndpointReference"), XmlSerializerFormat]
        GetEndpointReferenceResponse GetEndpointReference(GetEndpointReferenceRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetRemoteUser"), XmlSerializerFormat]
        [return: MessageParameter(Name = "RemoteUser")]
        RemoteUser GetRemoteUser();

        [OperationContract(Action = DeviceNs.Wsdl + "/SetRemoteUser"), XmlSerializerFormat]
        void SetRemoteUser(RemoteUser RemoteUser);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetUsers"), XmlSerializerFormat]
        GetUsersResponse GetUsers(GetUsersRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/CreateUsers"), XmlSerializerFormat]
        CreateUsersResponse CreateUsers(CreateUsersRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/DeleteUsers"), XmlSerializerFormat]
        DeleteUsersResponse DeleteUsers(DeleteUsersRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/SetUser"), XmlSerializerFormat]
        SetUserResponse SetUser(SetUserRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetWsdlUrl"), XmlSerializerFormat]
        GetWsdlUrlResponse GetWsdlUrl(GetWsdlUrlRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetHostname"), XmlSerializerFormat]
        [return: MessageParameter(Name = "HostnameInformation")]
        HostnameInformation GetHostname();

        [OperationContract(Action = DeviceNs.Wsdl + "/SetHostname"), XmlSerializerFormat]
        SetHostnameResponse SetHostname(SetHostnameRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/SetHostnameFromDHCP"), XmlSerializerFormat]
        [return: MessageParameter(Name = "RebootNeeded")]
        bool SetHostnameFromDHCP(bool FromDHCP);

        [OperationContract(Action = DeviceNs.Wsdl + "/SetDNS"), XmlSerializerFormat]
        SetDNSResponse SetDNS(SetDNSRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetNTP"), XmlSerializerFormat]
        [return: MessageParameter(Name = "NTPInformation")]
        NTPInformation GetNTP();

        [OperationContract(Action = DeviceNs.Wsdl + "/SetNTP"), XmlSerializerFormat]
        SetNTPResponse SetNTP(SetNTPRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetDynamicDNS"), XmlSerializerFormat]
        [return: MessageParameter(Name = "DynamicDNSInformation")]
        DynamicDNSInformation GetDynamicDNS();

        [OperationContract(Action = DeviceNs.Wsdl + "/SetDynamicDNS"), XmlSerializerFormat]
        SetDynamicDNSResponse SetDynamicDNS(SetDynamicDNSRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/SetNetworkInterfaces"), XmlSerializerFormat]
        [return: MessageParameter(Name = "RebootNeeded")]
        bool SetNetworkInterfaces(string InterfaceToken, NetworkInterfaceSetConfiguration NetworkInterface);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetNetworkProtocols"), XmlSerializerFormat]
        GetNetworkProtocolsResponse GetNetworkProtocols(GetNetworkProtocolsRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/SetNetworkProtocols"), XmlSerializerFormat]
        SetNetworkProtocolsResponse SetNetworkProtocols(SetNetworkProtocolsRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetNetworkDefaultGateway"), XmlSerializerFormat]
        [return: MessageParameter(Name = "NetworkGateway")]
        NetworkGateway GetNetworkDefaultGateway();

        [OperationContract(Action = DeviceNs.Wsdl + "/SetNetworkDefaultGateway"), XmlSerializerFormat]
        SetNetworkDefaultGatewayResponse SetNetworkDefaultGateway(SetNetworkDefaultGatewayRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetZeroConfiguration"), XmlSerializerFormat]
        [return: MessageParameter(Name = "ZeroConfiguration")]
        NetworkZeroConfiguration GetZeroConfiguration();

        [OperationContract(Action = DeviceNs.Wsdl + "/SetZeroConfiguration"), XmlSerializerFormat]
        void SetZeroConfiguration(string InterfaceToken, bool Enabled);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetIPAddressFilter"), XmlSerializerFormat]
        [return: MessageParameter(Name = "IPAddressFilter")]
        IPAddressFilter GetIPAddressFilter();

        [OperationContract(Action = DeviceNs.Wsdl + "/SetIPAddressFilter"), XmlSerializerFormat]
        void SetIPAddressFilter(IPAddressFilter IPAddressFilter);

        [OperationContract(Action = DeviceNs.Wsdl + "/AddIPAddressFilter"), XmlSerializerFormat]
        void AddIPAddressFilter(IPAddressFilter IPAddressFilter);

        [OperationContract(Action = DeviceNs.Wsdl + "/RemoveIPAddressFilter"), XmlSerializerFormat]
        void RemoveIPAddressFilter(IPAddressFilter IPAddressFilter);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetAccessPolicy"), XmlSerializerFormat]
        [return: MessageParameter(Name = "PolicyFile")]
        BinaryData GetAccessPolicy();

        [OperationContract(Action = DeviceNs.Wsdl + "/SetAccessPolicy"), XmlSerializerFormat]
        void SetAccessPolicy(BinaryData PolicyFile);

        [OperationContract(Action = DeviceNs.Wsdl + "/CreateCertificate"), XmlSerializerFormat]
        CreateCertificateResponse CreateCertificate(CreateCertificateRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetCertificates"), XmlSerializerFormat]
        GetCertificatesResponse GetCertificates(GetCertificatesRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetCertificatesStatus"), XmlSerializerFormat]
        GetCertificatesStatusResponse GetCertificatesStatus(GetCertificatesStatusRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/SetCertificatesStatus"), XmlSerializerFormat]
        SetCertificatesStatusResponse SetCertificatesStatus(SetCertificatesStatusRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/DeleteCertificates"), XmlSerializerFormat]
        DeleteCertificatesResponse DeleteCertificates(DeleteCertificatesRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetPkcs10Request"), XmlSerializerFormat]
        GetPkcs10RequestResponse GetPkcs10Request(GetPkcs10RequestRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/LoadCertificates"), XmlSerializerFormat]
        LoadCertificatesResponse LoadCertificates(LoadCertificatesRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetClientCertificateMode"), XmlSerializerFormat]
        [return: MessageParameter(Name = "Enabled")]
        bool GetClientCertificateMode();

        [OperationContract(Action = DeviceNs.Wsdl + "/SetClientCertificateMode"), XmlSerializerFormat]
        void SetClientCertificateMode(bool Enabled);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetRelayOutputs"), XmlSerializerFormat]
        GetRelayOutputsResponse GetRelayOutputs(GetRelayOutputsRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/SetRelayOutputSettings"), XmlSerializerFormat]
        void SetRelayOutputSettings(string RelayOutputToken, RelayOutputSettings Properties);

        [OperationContract(Action = DeviceNs.Wsdl + "/SetRelayOutputState"), XmlSerializerFormat]
        void SetRelayOutputState(string RelayOutputToken, RelayLogicalState LogicalState);

        [OperationContract(Action = DeviceNs.Wsdl + "/SendAuxiliaryCommand"), XmlSerializerFormat]
        [return: MessageParameter(Name = "AuxiliaryCommandResponse")]
        string SendAuxiliaryCommand(string AuxiliaryCommand);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetCACertificates"), XmlSerializerFormat]
        GetCACertificatesResponse GetCACertificates(GetCACertificatesRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/LoadCertificateWithPrivateKey"), XmlSerializerFormat]
        LoadCertificateWithPrivateKeyResponse LoadCertificateWithPrivateKey(LoadCertificateWithPrivateKeyRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetCertificateInformation"), XmlSerializerFormat]
        GetCertificateInformationResponse GetCertificateInformation(GetCertificateInformationRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/LoadCACertificates"), XmlSerializerFormat]
        LoadCACertificatesResponse LoadCACertificates(LoadCACertificatesRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/CreateDot1XConfiguration"), XmlSerializerFormat]
        void CreateDot1XConfiguration(Dot1XConfiguration Dot1XConfiguration);

        [OperationContract(Action = DeviceNs.Wsdl + "/SetDot1XConfiguration"), XmlSerializerFormat]
        void SetDot1XConfiguration(Dot1XConfiguration Dot1XConfiguration);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetDot1XConfiguration"), XmlSerializerFormat]
        [return: MessageParameter(Name = "Dot1XConfiguration")]
        Dot1XConfiguration GetDot1XConfiguration(string Dot1XConfigurationToken);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetDot1XConfigurations"), XmlSerializerFormat]
        GetDot1XConfigurationsResponse GetDot1XConfigurations(GetDot1XConfigurationsRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/DeleteDot1XConfiguration"), XmlSerializerFormat]
        DeleteDot1XConfigurationResponse DeleteDot1XConfiguration(DeleteDot1XConfigurationRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetDot11Capabilities"), XmlSerializerFormat]
        GetDot11CapabilitiesResponse GetDot11Capabilities(GetDot11CapabilitiesRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetDot11Status"), XmlSerializerFormat]
        [return: MessageParameter(Name = "Status")]
        Dot11Status GetDot11Status(string InterfaceToken);

        [OperationContract(Action = DeviceNs.Wsdl + "/ScanAvailableDot11Networks"), XmlSerializerFormat]
        ScanAvailableDot11NetworksResponse ScanAvailableDot11Networks(ScanAvailableDot11NetworksRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetSystemUris"), XmlSerializerFormat]
        GetSystemUrisResponse GetSystemUris(GetSystemUrisRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/StartFirmwareUpgrade"), XmlSerializerFormat]
        StartFirmwareUpgradeResponse StartFirmwareUpgrade(StartFirmwareUpgradeRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/StartSystemRestore"), XmlSerializerFormat]
        StartSystemRestoreResponse StartSystemRestore(StartSystemRestoreRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetStorageConfigurations"), XmlSerializerFormat]
        GetStorageConfigurationsResponse GetStorageConfigurations(GetStorageConfigurationsRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/CreateStorageConfiguration"), XmlSerializerFormat]
        [return: MessageParameter(Name = "Token")]
        string CreateStorageConfiguration(StorageConfigurationData StorageConfiguration);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetStorageConfiguration"), XmlSerializerFormat]
        [return: MessageParameter(Name = "StorageConfiguration")]
        StorageConfiguration GetStorageConfiguration(string Token);

        [OperationContract(Action = DeviceNs.Wsdl + "/SetStorageConfiguration"), XmlSerializerFormat]
        void SetStorageConfiguration(StorageConfiguration StorageConfiguration);

        [OperationContract(Action = DeviceNs.Wsdl + "/DeleteStorageConfiguration"), XmlSerializerFormat]
        void DeleteStorageConfiguration(string Token);

        [OperationContract(Action = DeviceNs.Wsdl + "/GetGeoLocation"), XmlSerializerFormat]
        GetGeoLocationResponse GetGeoLocation(GetGeoLocationRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/SetGeoLocation"), XmlSerializerFormat]
        SetGeoLocationResponse SetGeoLocation(SetGeoLocationRequest request);

        [OperationContract(Action = DeviceNs.Wsdl + "/DeleteGeoLocation"), XmlSerializerFormat]
        DeleteGeoLocationResponse DeleteGeoLocation(DeleteGeoLocationRequest request);
    }

    internal static class DeviceNs
    {
        public const string Wsdl = "http://www.onvif.org/ver10/device/wsdl";
        public const string Schema = "http://www.onvif.org/ver10/schema";
    }

    [MessageContract(WrapperName = "GetDeviceInformationResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)]
    internal class GetDeviceInformationResponse
    {
        [MessageBodyMember(Namespace = DeviceNs.Wsdl, Order = 0)] public string Manufacturer;
        [MessageBodyMember(Namespace = DeviceNs.Wsdl, Order = 1)] public string Model;
        [MessageBodyMember(Namespace = DeviceNs.Wsdl, Order = 2)] public string FirmwareVersion;
        [MessageBodyMember(Namespace = DeviceNs.Wsdl, Order = 3)] public string SerialNumber;
        [MessageBodyMember(Namespace = DeviceNs.Wsdl, Order = 4)] public string HardwareId;

        public GetDeviceInformationResponse()
        {
        }

        public GetDeviceInformationResponse(string Manufacturer, string Model, string FirmwareVersion, string SerialNumber, string HardwareId)
        {
            this.Manufacturer = Manufacturer;
            this.Model = Model;
            this.FirmwareVersion = FirmwareVersion;
            this.SerialNumber = SerialNumber;
            this.HardwareId = HardwareId;
        }
    }

    [MessageContract(WrapperName = "GetScopesResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)]
    internal class GetScopesResponse
    {
        [MessageBodyMember(Namespace = DeviceNs.Wsdl, Order = 0), XmlElement("Scopes")] public Scope[] Scopes;

        public GetScopesResponse()
        {
        }

        public GetScopesResponse(Scope[] Scopes)
        {
            this.Scopes = Scopes;
        }
    }

    [MessageContract(WrapperName = "GetCapabilitiesResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)]
    internal class GetCapabilitiesResponse
    {
        [MessageBodyMember(Namespace = DeviceNs.Wsdl, Order = 0)] public Capabilities Capabilities;

        public GetCapabilitiesResponse()
        {
        }

        public GetCapabilitiesResponse(Capabilities Capabilities)
        {
            this.Capabilities = Capabilities;
        }
    }

    [MessageContract(WrapperName = "GetNetworkInterfacesResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)]
    internal class GetNetworkInterfacesResponse
    {
        [MessageBodyMember(Namespace = DeviceNs.Wsdl, Order = 0), XmlElement("NetworkInterfaces")] public NetworkInterface[] NetworkInterfaces;

        public GetNetworkInterfacesResponse()
        {
        }

        public GetNetworkInterfacesResponse(NetworkInterface[] NetworkInterfaces)
        {
            this.NetworkInterfaces = NetworkInterfaces;
        }
    }

    [MessageContract(WrapperName = "GetServices", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetServicesRequest { [MessageBodyMember(Namespace = DeviceNs.Wsdl, Order = 0)] public bool IncludeCapability; }

    [MessageContract(WrapperName = "GetServicesResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)]
    internal class GetServicesResponse
    {
        [MessageBodyMember(Namespace = DeviceNs.Wsdl, Order = 0), XmlElement("Service")] public Service[] Service;

        public GetServicesResponse()
        {
        }

        public GetServicesResponse(Service[] Service)
        {
            this.Service = Service;
        }
    }

    [MessageContract(WrapperName = "GetDeviceInformation", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetDeviceInformationRequest { }
    [MessageContract(WrapperName = "GetScopes", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetScopesRequest { }
    [MessageContract(WrapperName = "GetCapabilities", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetCapabilitiesRequest { [MessageBodyMember(Namespace = DeviceNs.Wsdl, Order = 0), XmlElement("Category")] public CapabilityCategory[] Category; }
    [MessageContract(WrapperName = "GetNetworkInterfaces", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetNetworkInterfacesRequest { }
    [MessageContract(WrapperName = "RestoreSystem", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class RestoreSystemRequest { }
    [MessageContract(WrapperName = "RestoreSystemResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class RestoreSystemResponse { }
    [MessageContract(WrapperName = "GetSystemBackup", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetSystemBackupRequest { }
    [MessageContract(WrapperName = "GetSystemBackupResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetSystemBackupResponse { }
    [MessageContract(WrapperName = "SetScopes", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetScopesRequest { }
    [MessageContract(WrapperName = "SetScopesResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetScopesResponse { }
    [MessageContract(WrapperName = "AddScopes", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class AddScopesRequest { }
    [MessageContract(WrapperName = "AddScopesResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class AddScopesResponse { }
    [MessageContract(WrapperName = "RemoveScopes", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class RemoveScopesRequest { }
    [MessageContract(WrapperName = "RemoveScopesResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class RemoveScopesResponse { }
    [MessageContract(WrapperName = "GetDPAddresses", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetDPAddressesRequest { }
    [MessageContract(WrapperName = "GetDPAddressesResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetDPAddressesResponse { }
    [MessageContract(WrapperName = "SetDPAddresses", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetDPAddressesRequest { }
    [MessageContract(WrapperName = "SetDPAddressesResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetDPAddressesResponse { }
    [MessageContract(WrapperName = "GetEndpointReference", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetEndpointReferenceRequest { }
    [MessageContract(WrapperName = "GetEndpointReferenceResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetEndpointReferenceResponse { }
    [MessageContract(WrapperName = "GetUsers", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetUsersRequest { }
    [MessageContract(WrapperName = "GetUsersResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetUsersResponse { }
    [MessageContract(WrapperName = "CreateUsers", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class CreateUsersRequest { }
    [MessageContract(WrapperName = "CreateUsersResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class CreateUsersResponse { }
    [MessageContract(WrapperName = "DeleteUsers", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class DeleteUsersRequest { }
    [MessageContract(WrapperName = "DeleteUsersResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class DeleteUsersResponse { }
    [MessageContract(WrapperName = "SetUser", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetUserRequest { }
    [MessageContract(WrapperName = "SetUserResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetUserResponse { }
    [MessageContract(WrapperName = "GetWsdlUrl", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetWsdlUrlRequest { }
    [MessageContract(WrapperName = "GetWsdlUrlResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetWsdlUrlResponse { }
    [MessageContract(WrapperName = "SetHostname", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetHostnameRequest { }
    [MessageContract(WrapperName = "SetHostnameResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetHostnameResponse { }
    [MessageContract(WrapperName = "SetDNS", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetDNSRequest { }
    [MessageContract(WrapperName = "SetDNSResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetDNSResponse { }
    [MessageContract(WrapperName = "SetNTP", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetNTPRequest { }
    [MessageContract(WrapperName = "SetNTPResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetNTPResponse { }
    [MessageContract(WrapperName = "SetDynamicDNS", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetDynamicDNSRequest { }
    [MessageContract(WrapperName = "SetDynamicDNSResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetDynamicDNSResponse { }
    [MessageContract(WrapperName = "GetNetworkProtocols", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetNetworkProtocolsRequest { }
    [MessageContract(WrapperName = "GetNetworkProtocolsResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetNetworkProtocolsResponse { }
    [MessageContract(WrapperName = "SetNetworkProtocols", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetNetworkProtocolsRequest { }
    [MessageContract(WrapperName = "SetNetworkProtocolsResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetNetworkProtocolsResponse { }
    [MessageContract(WrapperName = "SetNetworkDefaultGateway", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetNetworkDefaultGatewayRequest { }
    [MessageContract(WrapperName = "SetNetworkDefaultGatewayResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetNetworkDefaultGatewayResponse { }
    [MessageContract(WrapperName = "CreateCertificate", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class CreateCertificateRequest { }
    [MessageContract(WrapperName = "CreateCertificateResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class CreateCertificateResponse { }
    [MessageContract(WrapperName = "GetCertificates", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetCertificatesRequest { }
    [MessageContract(WrapperName = "GetCertificatesResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetCertificatesResponse { }
    [MessageContract(WrapperName = "GetCertificatesStatus", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetCertificatesStatusRequest { }
    [MessageContract(WrapperName = "GetCertificatesStatusResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetCertificatesStatusResponse { }
    [MessageContract(WrapperName = "SetCertificatesStatus", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetCertificatesStatusRequest { }
    [MessageContract(WrapperName = "SetCertificatesStatusResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetCertificatesStatusResponse { }
    [MessageContract(WrapperName = "DeleteCertificates", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class DeleteCertificatesRequest { }
    [MessageContract(WrapperName = "DeleteCertificatesResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class DeleteCertificatesResponse { }
    [MessageContract(WrapperName = "GetPkcs10Request", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetPkcs10RequestRequest { }
    [MessageContract(WrapperName = "GetPkcs10RequestResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetPkcs10RequestResponse { }
    [MessageContract(WrapperName = "LoadCertificates", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class LoadCertificatesRequest { }
    [MessageContract(WrapperName = "LoadCertificatesResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class LoadCertificatesResponse { }
    [MessageContract(WrapperName = "GetRelayOutputs", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetRelayOutputsRequest { }
    [MessageContract(WrapperName = "GetRelayOutputsResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetRelayOutputsResponse
    {
        [MessageBodyMember(Namespace = DeviceNs.Wsdl, Order = 0), XmlElement("RelayOutputs")] public RelayOutput[] RelayOutputs;
    }
    [MessageContract(WrapperName = "GetCACertificates", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetCACertificatesRequest { }
    [MessageContract(WrapperName = "GetCACertificatesResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetCACertificatesResponse { }
    [MessageContract(WrapperName = "LoadCertificateWithPrivateKey", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class LoadCertificateWithPrivateKeyRequest { }
    [MessageContract(WrapperName = "LoadCertificateWithPrivateKeyResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class LoadCertificateWithPrivateKeyResponse { }
    [MessageContract(WrapperName = "GetCertificateInformation", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetCertificateInformationRequest { }
    [MessageContract(WrapperName = "GetCertificateInformationResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetCertificateInformationResponse { }
    [MessageContract(WrapperName = "LoadCACertificates", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class LoadCACertificatesRequest { }
    [MessageContract(WrapperName = "LoadCACertificatesResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class LoadCACertificatesResponse { }
    [MessageContract(WrapperName = "GetDot1XConfigurations", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetDot1XConfigurationsRequest { }
    [MessageContract(WrapperName = "GetDot1XConfigurationsResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetDot1XConfigurationsResponse { }
    [MessageContract(WrapperName = "DeleteDot1XConfiguration", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class DeleteDot1XConfigurationRequest { }
    [MessageContract(WrapperName = "DeleteDot1XConfigurationResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class DeleteDot1XConfigurationResponse { }
    [MessageContract(WrapperName = "GetDot11Capabilities", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetDot11CapabilitiesRequest { }
    [MessageContract(WrapperName = "GetDot11CapabilitiesResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetDot11CapabilitiesResponse { }
    [MessageContract(WrapperName = "ScanAvailableDot11Networks", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class ScanAvailableDot11NetworksRequest { }
    [MessageContract(WrapperName = "ScanAvailableDot11NetworksResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class ScanAvailableDot11NetworksResponse { }
    [MessageContract(WrapperName = "GetSystemUris", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetSystemUrisRequest { }
    [MessageContract(WrapperName = "GetSystemUrisResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetSystemUrisResponse { }
    [MessageContract(WrapperName = "StartFirmwareUpgrade", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class StartFirmwareUpgradeRequest { }
    [MessageContract(WrapperName = "StartFirmwareUpgradeResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class StartFirmwareUpgradeResponse { }
    [MessageContract(WrapperName = "StartSystemRestore", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class StartSystemRestoreRequest { }
    [MessageContract(WrapperName = "StartSystemRestoreResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class StartSystemRestoreResponse { }
    [MessageContract(WrapperName = "GetStorageConfigurations", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetStorageConfigurationsRequest { }
    [MessageContract(WrapperName = "GetStorageConfigurationsResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetStorageConfigurationsResponse { }
    [MessageContract(WrapperName = "GetGeoLocation", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetGeoLocationRequest { }
    [MessageContract(WrapperName = "GetGeoLocationResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class GetGeoLocationResponse { }
    [MessageContract(WrapperName = "SetGeoLocation", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetGeoLocationRequest { }
    [MessageContract(WrapperName = "SetGeoLocationResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class SetGeoLocationResponse { }
    [MessageContract(WrapperName = "DeleteGeoLocation", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class DeleteGeoLocationRequest { }
    [MessageContract(WrapperName = "DeleteGeoLocationResponse", WrapperNamespace = DeviceNs.Wsdl, IsWrapped = true)] internal class DeleteGeoLocationResponse { }

    [XmlType(Namespace = DeviceNs.Schema)]
    public class Capabilities
    {
        [XmlElement(Order = 0)] public AnalyticsCapabilities Analytics { get; set; }
        [XmlElement(Order = 1)] public DeviceCapabilities Device { get; set; }
        [XmlElement(Order = 2)] public EventCapabilities Events { get; set; }
        [XmlElement(Order = 3)] public ImagingCapabilities Imaging { get; set; }
        [XmlElement(Order = 4)] public MediaCapabilities Media { get; set; }
        [XmlElement(Order = 5)] public PTZCapabilities PTZ { get; set; }
        [XmlElement(Order = 6)] public CapabilitiesExtension Extension { get; set; }
    }

    [XmlType(Namespace = DeviceNs.Schema)]
    public class AnalyticsCapabilities
    {
        [XmlElement(DataType = "anyURI", Order = 0)] public string XAddr { get; set; }
        [XmlElement(Order = 1)] public bool RuleSupport { get; set; }
        [XmlElement(Order = 2)] public bool AnalyticsModuleSupport { get; set; }
    }

    [XmlType(Namespace = DeviceNs.Schema)]
    public class DeviceCapabilities
    {
        [XmlElement(DataType = "anyURI", Order = 0)] public string XAddr { get; set; }
        [XmlElement(Order = 1)] public SystemCapabilities1 System { get; set; }
        /// <summary>The device's inputs and relay outputs (006's RelayOutputCamera reads their counts).</summary>
        [XmlElement(Order = 2)] public IOCapabilities IO { get; set; }
    }

    [XmlType(Namespace = DeviceNs.Schema)]
    public class IOCapabilities
    {
        [XmlElement(Order = 0)] public int InputConnectors { get; set; }
        [XmlIgnore] public bool InputConnectorsSpecified { get; set; }
        [XmlElement(Order = 1)] public int RelayOutputs { get; set; }
        [XmlIgnore] public bool RelayOutputsSpecified { get; set; }
    }

    [XmlType(TypeName = "SystemCapabilities", Namespace = DeviceNs.Schema)]
    public class SystemCapabilities1
    {
        [XmlElement(Order = 0)] public bool DiscoveryResolve { get; set; }
        [XmlElement(Order = 1)] public bool DiscoveryBye { get; set; }
        [XmlElement(Order = 2)] public bool RemoteDiscovery { get; set; }
        [XmlElement(Order = 3)] public bool SystemBackup { get; set; }
        [XmlElement(Order = 4)] public bool SystemLogging { get; set; }
        [XmlElement(Order = 5)] public bool FirmwareUpgrade { get; set; }
        [XmlElement("SupportedVersions", Order = 6)] public OnvifVersion[] SupportedVersions { get; set; }
    }

    [XmlType(Namespace = DeviceNs.Schema)]
    public class OnvifVersion
    {
        [XmlElement(Order = 0)] public int Major { get; set; }
        [XmlElement(Order = 1)] public int Minor { get; set; }
    }

    [XmlType(Namespace = DeviceNs.Wsdl)]
    public class Service
    {
        [XmlElement(DataType = "anyURI", Order = 0)] public string Namespace { get; set; }
        [XmlElement(DataType = "anyURI", Order = 1)] public string XAddr { get; set; }
        [XmlElement(Order = 2)] public OnvifVersion Version { get; set; }
    }

    [XmlType(Namespace = DeviceNs.Schema)]
    public class Scope
    {
        [XmlElement(Order = 0)] public ScopeDefinition ScopeDef { get; set; }
        [XmlElement(DataType = "anyURI", Order = 1)] public string ScopeItem { get; set; }
    }

    [XmlType(Namespace = DeviceNs.Schema)]
    public class SystemDateTime
    {
        [XmlElement(Order = 0)] public DateTime UTCDateTime { get; set; }
        [XmlElement(Order = 1)] public DateTime LocalDateTime { get; set; }
    }

    [XmlType(Namespace = DeviceNs.Schema)]
    public class DateTime
    {
        [XmlElement(Order = 0)] public Time Time { get; set; }
        [XmlElement(Order = 1)] public Date Date { get; set; }
    }

    [XmlType(Namespace = DeviceNs.Schema)]
    public class Date
    {
        [XmlElement(Order = 0)] public int Year { get; set; }
        [XmlElement(Order = 1)] public int Month { get; set; }
        [XmlElement(Order = 2)] public int Day { get; set; }
    }

    [XmlType(Namespace = DeviceNs.Schema)]
    public class Time
    {
        [XmlElement(Order = 0)] public int Hour { get; set; }
        [XmlElement(Order = 1)] public int Minute { get; set; }
        [XmlElement(Order = 2)] public int Second { get; set; }
    }

    // Types the contract names only in operations the service refuses.
    [XmlType(Namespace = DeviceNs.Schema)] public class NetworkInterface { }
    [XmlType(Namespace = DeviceNs.Schema)] public class DNSInformation { }
    [XmlType(Namespace = DeviceNs.Wsdl)] public class DeviceServiceCapabilities { }
    [XmlType(Namespace = DeviceNs.Schema)] public class TimeZone { }
    [XmlType(Namespace = DeviceNs.Schema)] public enum FactoryDefaultType { Hard, Soft }
    [XmlType(Namespace = DeviceNs.Schema)] public class AttachmentData { }
    [XmlType(Namespace = DeviceNs.Schema)] public class SystemLog { }
    [XmlType(Namespace = DeviceNs.Schema)] public class SupportInformation { }
    [XmlType(Namespace = DeviceNs.Schema)] public class RemoteUser { }
    [XmlType(Namespace = DeviceNs.Schema)] public class HostnameInformation { }
    [XmlType(Namespace = DeviceNs.Schema)] public class NTPInformation { }
    [XmlType(Namespace = DeviceNs.Schema)] public class DynamicDNSInformation { }
    [XmlType(Namespace = DeviceNs.Schema)] public class NetworkInterfaceSetConfiguration { }
    [XmlType(Namespace = DeviceNs.Schema)] public class NetworkGateway { }
    [XmlType(Namespace = DeviceNs.Schema)] public class NetworkZeroConfiguration { }
    [XmlType(Namespace = DeviceNs.Schema)] public class IPAddressFilter { }
    [XmlType(Namespace = DeviceNs.Schema)] public class BinaryData { }
    [XmlType(Namespace = DeviceNs.Schema)] public class RelayOutputSettings
    {
        [XmlElement(Order = 0)] public RelayMode Mode { get; set; }
        [XmlElement(DataType = "duration", Order = 1)] public string DelayTime { get; set; }
        [XmlElement(Order = 2)] public RelayIdleState IdleState { get; set; }
    }

    /// <summary>A relay output of the device: its token and settings (006's RelayOutputCamera switches them).</summary>
    [XmlType(Namespace = DeviceNs.Schema)]
    public class RelayOutput
    {
        [XmlElement(Order = 0)] public RelayOutputSettings Properties { get; set; }
        [XmlAttribute] public string token { get; set; }
    }
    [XmlType(Namespace = DeviceNs.Schema)] public class Dot1XConfiguration { }
    [XmlType(Namespace = DeviceNs.Schema)] public class Dot11Status { }
    [XmlType(Namespace = DeviceNs.Wsdl)] public class StorageConfigurationData { }
    [XmlType(Namespace = DeviceNs.Wsdl)] public class StorageConfiguration { }
}
