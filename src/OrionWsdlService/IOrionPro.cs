namespace OrionWsdlService {

    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="IOrionPro")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IOrionPro {

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetReplService", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        GetReplServiceResponse GetReplService(GetReplServiceRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetReplService", ReplyAction="*")]
        System.Threading.Tasks.Task<GetReplServiceResponse> GetReplServiceAsync(GetReplServiceRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetServiceInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetServiceInfoResponse GetServiceInfo(GetServiceInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetServiceInfo", ReplyAction="*")]
        System.Threading.Tasks.Task<GetServiceInfoResponse> GetServiceInfoAsync(GetServiceInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEventTypes", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetEventTypesResponse GetEventTypes(GetEventTypesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEventTypes", ReplyAction="*")]
        System.Threading.Tasks.Task<GetEventTypesResponse> GetEventTypesAsync(GetEventTypesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEvents", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetEventsResponse GetEvents(GetEventsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEvents", ReplyAction="*")]
        System.Threading.Tasks.Task<GetEventsResponse> GetEventsAsync(GetEventsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEventsCount", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetEventsCountResponse GetEventsCount(GetEventsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEventsCount", ReplyAction="*")]
        System.Threading.Tasks.Task<GetEventsCountResponse> GetEventsCountAsync(GetEventsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetAccessLevels", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetAccessLevelsResponse GetAccessLevels(GetAccessLevelsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetAccessLevels", ReplyAction="*")]
        System.Threading.Tasks.Task<GetAccessLevelsResponse> GetAccessLevelsAsync(GetAccessLevelsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetAccessLevelById", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetAccessLevelByIdResponse GetAccessLevelById(GetAccessLevelByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetAccessLevelById", ReplyAction="*")]
        System.Threading.Tasks.Task<GetAccessLevelByIdResponse> GetAccessLevelByIdAsync(GetAccessLevelByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetAccessLevelsCount", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetAccessLevelsCountResponse GetAccessLevelsCount(GetAccessLevelsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetAccessLevelsCount", ReplyAction="*")]
        System.Threading.Tasks.Task<GetAccessLevelsCountResponse> GetAccessLevelsCountAsync(GetAccessLevelsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetAccessZones", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetAccessZonesResponse GetAccessZones(GetAccessZonesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetAccessZones", ReplyAction="*")]
        System.Threading.Tasks.Task<GetAccessZonesResponse> GetAccessZonesAsync(GetAccessZonesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEntryPoints", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetEntryPointsResponse GetEntryPoints(GetEntryPointsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEntryPoints", ReplyAction="*")]
        System.Threading.Tasks.Task<GetEntryPointsResponse> GetEntryPointsAsync(GetEntryPointsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEntryPointsCount", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetEntryPointsCountResponse GetEntryPointsCount(GetEntryPointsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEntryPointsCount", ReplyAction="*")]
        System.Threading.Tasks.Task<GetEntryPointsCountResponse> GetEntryPointsCountAsync(GetEntryPointsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersons", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetPersonsResponse GetPersons(GetPersonsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersons", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonsResponse> GetPersonsAsync(GetPersonsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonsCount", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetPersonsCountResponse GetPersonsCount(GetPersonsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonsCount", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonsCountResponse> GetPersonsCountAsync(GetPersonsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonById", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetPersonByIdResponse GetPersonById(GetPersonByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonById", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonByIdResponse> GetPersonByIdAsync(GetPersonByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonByExternalId", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetPersonByExternalIdResponse GetPersonByExternalId(GetPersonByExternalIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonByExternalId", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonByExternalIdResponse> GetPersonByExternalIdAsync(GetPersonByExternalIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonByTabNumber", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetPersonByTabNumberResponse GetPersonByTabNumber(GetPersonByTabNumberRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonByTabNumber", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonByTabNumberResponse> GetPersonByTabNumberAsync(GetPersonByTabNumberRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddPerson", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        AddPersonResponse AddPerson(AddPersonRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddPerson", ReplyAction="*")]
        System.Threading.Tasks.Task<AddPersonResponse> AddPersonAsync(AddPersonRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdatePerson", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        UpdatePersonResponse UpdatePerson(UpdatePersonRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdatePerson", ReplyAction="*")]
        System.Threading.Tasks.Task<UpdatePersonResponse> UpdatePersonAsync(UpdatePersonRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonPassList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetPersonPassListResponse GetPersonPassList(GetPersonPassListRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonPassList", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonPassListResponse> GetPersonPassListAsync(GetPersonPassListRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonByPass", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetPersonByPassResponse GetPersonByPass(GetPersonByPassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonByPass", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonByPassResponse> GetPersonByPassAsync(GetPersonByPassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonPassListByPass", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetPersonPassListByPassResponse GetPersonPassListByPass(GetPersonPassListByPassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonPassListByPass", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonPassListByPassResponse> GetPersonPassListByPassAsync(GetPersonPassListByPassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#PutPassWithAccLevels", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        PutPassWithAccLevelsResponse PutPassWithAccLevels(PutPassWithAccLevelsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#PutPassWithAccLevels", ReplyAction="*")]
        System.Threading.Tasks.Task<PutPassWithAccLevelsResponse> PutPassWithAccLevelsAsync(PutPassWithAccLevelsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#PutPassWithEntryPoints", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        PutPassWithEntryPointsResponse PutPassWithEntryPoints(PutPassWithEntryPointsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#PutPassWithEntryPoints", ReplyAction="*")]
        System.Threading.Tasks.Task<PutPassWithEntryPointsResponse> PutPassWithEntryPointsAsync(PutPassWithEntryPointsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#BlockPass", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        BlockPassResponse BlockPass(BlockPassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#BlockPass", ReplyAction="*")]
        System.Threading.Tasks.Task<BlockPassResponse> BlockPassAsync(BlockPassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#BlockPerson", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        BlockPersonResponse BlockPerson(BlockPersonRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#BlockPerson", ReplyAction="*")]
        System.Threading.Tasks.Task<BlockPersonResponse> BlockPersonAsync(BlockPersonRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeletePass", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        DeletePassResponse DeletePass(DeletePassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeletePass", ReplyAction="*")]
        System.Threading.Tasks.Task<DeletePassResponse> DeletePassAsync(DeletePassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeletePerson", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        DeletePersonResponse DeletePerson(DeletePersonRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeletePerson", ReplyAction="*")]
        System.Threading.Tasks.Task<DeletePersonResponse> DeletePersonAsync(DeletePersonRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#StopPerson", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        StopPersonResponse StopPerson(StopPersonRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#StopPerson", ReplyAction="*")]
        System.Threading.Tasks.Task<StopPersonResponse> StopPersonAsync(StopPersonRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetCompanies", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetCompaniesResponse GetCompanies(GetCompaniesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetCompanies", ReplyAction="*")]
        System.Threading.Tasks.Task<GetCompaniesResponse> GetCompaniesAsync(GetCompaniesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetCompanyById", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetCompanyByIdResponse GetCompanyById(GetCompanyByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetCompanyById", ReplyAction="*")]
        System.Threading.Tasks.Task<GetCompanyByIdResponse> GetCompanyByIdAsync(GetCompanyByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#SearchCompany", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        SearchCompanyResponse SearchCompany(SearchCompanyRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#SearchCompany", ReplyAction="*")]
        System.Threading.Tasks.Task<SearchCompanyResponse> SearchCompanyAsync(SearchCompanyRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#CreateCompany", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        CreateCompanyResponse CreateCompany(CreateCompanyRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#CreateCompany", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateCompanyResponse> CreateCompanyAsync(CreateCompanyRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdateCompany", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        UpdateCompanyResponse UpdateCompany(UpdateCompanyRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdateCompany", ReplyAction="*")]
        System.Threading.Tasks.Task<UpdateCompanyResponse> UpdateCompanyAsync(UpdateCompanyRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteCompany", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        DeleteCompanyResponse DeleteCompany(DeleteCompanyRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteCompany", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteCompanyResponse> DeleteCompanyAsync(DeleteCompanyRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetDepartments", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetDepartmentsResponse GetDepartments(GetDepartmentsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetDepartments", ReplyAction="*")]
        System.Threading.Tasks.Task<GetDepartmentsResponse> GetDepartmentsAsync(GetDepartmentsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetDepartmentById", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetDepartmentByIdResponse GetDepartmentById(GetDepartmentByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetDepartmentById", ReplyAction="*")]
        System.Threading.Tasks.Task<GetDepartmentByIdResponse> GetDepartmentByIdAsync(GetDepartmentByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#SearchDepartment", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        SearchDepartmentResponse SearchDepartment(SearchDepartmentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#SearchDepartment", ReplyAction="*")]
        System.Threading.Tasks.Task<SearchDepartmentResponse> SearchDepartmentAsync(SearchDepartmentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#CreateDepartment", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        CreateDepartmentResponse CreateDepartment(CreateDepartmentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#CreateDepartment", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateDepartmentResponse> CreateDepartmentAsync(CreateDepartmentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdateDepartment", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        UpdateDepartmentResponse UpdateDepartment(UpdateDepartmentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdateDepartment", ReplyAction="*")]
        System.Threading.Tasks.Task<UpdateDepartmentResponse> UpdateDepartmentAsync(UpdateDepartmentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteDepartment", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        DeleteDepartmentResponse DeleteDepartment(DeleteDepartmentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteDepartment", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteDepartmentResponse> DeleteDepartmentAsync(DeleteDepartmentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetCompanyDepartments", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetCompanyDepartmentsResponse GetCompanyDepartments(GetCompanyDepartmentsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetCompanyDepartments", ReplyAction="*")]
        System.Threading.Tasks.Task<GetCompanyDepartmentsResponse> GetCompanyDepartmentsAsync(GetCompanyDepartmentsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPositions", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetPositionsResponse GetPositions(GetPositionsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPositions", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPositionsResponse> GetPositionsAsync(GetPositionsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPositionById", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetPositionByIdResponse GetPositionById(GetPositionByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPositionById", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPositionByIdResponse> GetPositionByIdAsync(GetPositionByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#SearchPosition", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        SearchPositionResponse SearchPosition(SearchPositionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#SearchPosition", ReplyAction="*")]
        System.Threading.Tasks.Task<SearchPositionResponse> SearchPositionAsync(SearchPositionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#CreatePosition", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        CreatePositionResponse CreatePosition(CreatePositionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#CreatePosition", ReplyAction="*")]
        System.Threading.Tasks.Task<CreatePositionResponse> CreatePositionAsync(CreatePositionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdatePosition", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        UpdatePositionResponse UpdatePosition(UpdatePositionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdatePosition", ReplyAction="*")]
        System.Threading.Tasks.Task<UpdatePositionResponse> UpdatePositionAsync(UpdatePositionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeletePosition", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        DeletePositionResponse DeletePosition(DeletePositionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeletePosition", ReplyAction="*")]
        System.Threading.Tasks.Task<DeletePositionResponse> DeletePositionAsync(DeletePositionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeletePersonByPass", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        DeletePersonByPassResponse DeletePersonByPass(DeletePersonByPassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeletePersonByPass", ReplyAction="*")]
        System.Threading.Tasks.Task<DeletePersonByPassResponse> DeletePersonByPassAsync(DeletePersonByPassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#StopPersonByPass", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        StopPersonByPassResponse StopPersonByPass(StopPersonByPassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#StopPersonByPass", ReplyAction="*")]
        System.Threading.Tasks.Task<StopPersonByPassResponse> StopPersonByPassAsync(StopPersonByPassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#BlockPersonByPass", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        BlockPersonByPassResponse BlockPersonByPass(BlockPersonByPassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#BlockPersonByPass", ReplyAction="*")]
        System.Threading.Tasks.Task<BlockPersonByPassResponse> BlockPersonByPassAsync(BlockPersonByPassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#CreateTimeWindow", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        CreateTimeWindowResponse CreateTimeWindow(CreateTimeWindowRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#CreateTimeWindow", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateTimeWindowResponse> CreateTimeWindowAsync(CreateTimeWindowRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteTimeWindow", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        DeleteTimeWindowResponse DeleteTimeWindow(DeleteTimeWindowRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteTimeWindow", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteTimeWindowResponse> DeleteTimeWindowAsync(DeleteTimeWindowRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetTimeWindows", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetTimeWindowsResponse GetTimeWindows(GetTimeWindowsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetTimeWindows", ReplyAction="*")]
        System.Threading.Tasks.Task<GetTimeWindowsResponse> GetTimeWindowsAsync(GetTimeWindowsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetTimeWindowById", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetTimeWindowByIdResponse GetTimeWindowById(GetTimeWindowByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetTimeWindowById", ReplyAction="*")]
        System.Threading.Tasks.Task<GetTimeWindowByIdResponse> GetTimeWindowByIdAsync(GetTimeWindowByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#EditTimeWindow", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        EditTimeWindowResponse EditTimeWindow(EditTimeWindowRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#EditTimeWindow", ReplyAction="*")]
        System.Threading.Tasks.Task<EditTimeWindowResponse> EditTimeWindowAsync(EditTimeWindowRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddTimeInterval", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        AddTimeIntervalResponse AddTimeInterval(AddTimeIntervalRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddTimeInterval", ReplyAction="*")]
        System.Threading.Tasks.Task<AddTimeIntervalResponse> AddTimeIntervalAsync(AddTimeIntervalRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#EditTimeInterval", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        EditTimeIntervalResponse EditTimeInterval(EditTimeIntervalRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#EditTimeInterval", ReplyAction="*")]
        System.Threading.Tasks.Task<EditTimeIntervalResponse> EditTimeIntervalAsync(EditTimeIntervalRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteTimeInterval", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        DeleteTimeIntervalResponse DeleteTimeInterval(DeleteTimeIntervalRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteTimeInterval", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteTimeIntervalResponse> DeleteTimeIntervalAsync(DeleteTimeIntervalRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#CreateAccessLevel", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        CreateAccessLevelResponse CreateAccessLevel(CreateAccessLevelRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#CreateAccessLevel", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateAccessLevelResponse> CreateAccessLevelAsync(CreateAccessLevelRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteAccessLevel", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        DeleteAccessLevelResponse DeleteAccessLevel(DeleteAccessLevelRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteAccessLevel", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteAccessLevelResponse> DeleteAccessLevelAsync(DeleteAccessLevelRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddAccessLevelItem", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        AddAccessLevelItemResponse AddAccessLevelItem(AddAccessLevelItemRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddAccessLevelItem", ReplyAction="*")]
        System.Threading.Tasks.Task<AddAccessLevelItemResponse> AddAccessLevelItemAsync(AddAccessLevelItemRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#EditAccessLevelItem", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        EditAccessLevelItemResponse EditAccessLevelItem(EditAccessLevelItemRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#EditAccessLevelItem", ReplyAction="*")]
        System.Threading.Tasks.Task<EditAccessLevelItemResponse> EditAccessLevelItemAsync(EditAccessLevelItemRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteAccessLevelItem", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        DeleteAccessLevelItemResponse DeleteAccessLevelItem(DeleteAccessLevelItemRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteAccessLevelItem", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteAccessLevelItemResponse> DeleteAccessLevelItemAsync(DeleteAccessLevelItemRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#EditAccessLevel", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        EditAccessLevelResponse EditAccessLevel(EditAccessLevelRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#EditAccessLevel", ReplyAction="*")]
        System.Threading.Tasks.Task<EditAccessLevelResponse> EditAccessLevelAsync(EditAccessLevelRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetKeyData", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetKeyDataResponse GetKeyData(GetKeyDataRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetKeyData", ReplyAction="*")]
        System.Threading.Tasks.Task<GetKeyDataResponse> GetKeyDataAsync(GetKeyDataRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetKeysCount", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetKeysCountResponse GetKeysCount(GetKeysCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetKeysCount", ReplyAction="*")]
        System.Threading.Tasks.Task<GetKeysCountResponse> GetKeysCountAsync(GetKeysCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetKeys", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetKeysResponse GetKeys(GetKeysRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetKeys", ReplyAction="*")]
        System.Threading.Tasks.Task<GetKeysResponse> GetKeysAsync(GetKeysRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdateKeyData", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        UpdateKeyDataResponse UpdateKeyData(UpdateKeyDataRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdateKeyData", ReplyAction="*")]
        System.Threading.Tasks.Task<UpdateKeyDataResponse> UpdateKeyDataAsync(UpdateKeyDataRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetComPorts", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetComPortsResponse GetComPorts(GetComPortsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetComPorts", ReplyAction="*")]
        System.Threading.Tasks.Task<GetComPortsResponse> GetComPortsAsync(GetComPortsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetComputers", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetComputersResponse GetComputers(GetComputersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetComputers", ReplyAction="*")]
        System.Threading.Tasks.Task<GetComputersResponse> GetComputersAsync(GetComputersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetDevices", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetDevicesResponse GetDevices(GetDevicesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetDevices", ReplyAction="*")]
        System.Threading.Tasks.Task<GetDevicesResponse> GetDevicesAsync(GetDevicesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetDevicesItems", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetDevicesItemsResponse GetDevicesItems(GetDevicesItemsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetDevicesItems", ReplyAction="*")]
        System.Threading.Tasks.Task<GetDevicesItemsResponse> GetDevicesItemsAsync(GetDevicesItemsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetSections", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetSectionsResponse GetSections(GetSectionsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetSections", ReplyAction="*")]
        System.Threading.Tasks.Task<GetSectionsResponse> GetSectionsAsync(GetSectionsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetSectionsGroups", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetSectionsGroupsResponse GetSectionsGroups(GetSectionsGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetSectionsGroups", ReplyAction="*")]
        System.Threading.Tasks.Task<GetSectionsGroupsResponse> GetSectionsGroupsAsync(GetSectionsGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetItems", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetItemsResponse GetItems(GetItemsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetItems", ReplyAction="*")]
        System.Threading.Tasks.Task<GetItemsResponse> GetItemsAsync(GetItemsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetSectionsGroupsItems", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetSectionsGroupsItemsResponse GetSectionsGroupsItems(GetSectionsGroupsItemsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetSectionsGroupsItems", ReplyAction="*")]
        System.Threading.Tasks.Task<GetSectionsGroupsItemsResponse> GetSectionsGroupsItemsAsync(GetSectionsGroupsItemsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetSectionItems", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetSectionItemsResponse GetSectionItems(GetSectionItemsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetSectionItems", ReplyAction="*")]
        System.Threading.Tasks.Task<GetSectionItemsResponse> GetSectionItemsAsync(GetSectionItemsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonsWithEmptyPassList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetPersonsWithEmptyPassListResponse GetPersonsWithEmptyPassList(GetPersonsWithEmptyPassListRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonsWithEmptyPassList", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonsWithEmptyPassListResponse> GetPersonsWithEmptyPassListAsync(GetPersonsWithEmptyPassListRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#SendPasswordToEmail", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        SendPasswordToEmailResponse SendPasswordToEmail(SendPasswordToEmailRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#SendPasswordToEmail", ReplyAction="*")]
        System.Threading.Tasks.Task<SendPasswordToEmailResponse> SendPasswordToEmailAsync(SendPasswordToEmailRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEventsGroups", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetEventsGroupsResponse GetEventsGroups(GetEventsGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEventsGroups", ReplyAction="*")]
        System.Threading.Tasks.Task<GetEventsGroupsResponse> GetEventsGroupsAsync(GetEventsGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEventsGroupById", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetEventsGroupByIdResponse GetEventsGroupById(GetEventsGroupByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEventsGroupById", ReplyAction="*")]
        System.Threading.Tasks.Task<GetEventsGroupByIdResponse> GetEventsGroupByIdAsync(GetEventsGroupByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEventsGroupsByEventTypeId", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetEventsGroupsByEventTypeIdResponse GetEventsGroupsByEventTypeId(GetEventsGroupsByEventTypeIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetEventsGroupsByEventTypeId", ReplyAction="*")]
        System.Threading.Tasks.Task<GetEventsGroupsByEventTypeIdResponse> GetEventsGroupsByEventTypeIdAsync(GetEventsGroupsByEventTypeIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetVisits", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetVisitsResponse GetVisits(GetVisitsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetVisits", ReplyAction="*")]
        System.Threading.Tasks.Task<GetVisitsResponse> GetVisitsAsync(GetVisitsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetVisitById", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetVisitByIdResponse GetVisitById(GetVisitByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetVisitById", ReplyAction="*")]
        System.Threading.Tasks.Task<GetVisitByIdResponse> GetVisitByIdAsync(GetVisitByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddVisit", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        AddVisitResponse AddVisit(AddVisitRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddVisit", ReplyAction="*")]
        System.Threading.Tasks.Task<AddVisitResponse> AddVisitAsync(AddVisitRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteVisit", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        DeleteVisitResponse DeleteVisit(DeleteVisitRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteVisit", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteVisitResponse> DeleteVisitAsync(DeleteVisitRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdateVisit", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        UpdateVisitResponse UpdateVisit(UpdateVisitRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdateVisit", ReplyAction="*")]
        System.Threading.Tasks.Task<UpdateVisitResponse> UpdateVisitAsync(UpdateVisitRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetDbChangeLogItemsCount", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetDbChangeLogItemsCountResponse GetDbChangeLogItemsCount(GetDbChangeLogItemsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetDbChangeLogItemsCount", ReplyAction="*")]
        System.Threading.Tasks.Task<GetDbChangeLogItemsCountResponse> GetDbChangeLogItemsCountAsync(GetDbChangeLogItemsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetDbChangeLogItems", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetDbChangeLogItemsResponse GetDbChangeLogItems(GetDbChangeLogItemsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetDbChangeLogItems", ReplyAction="*")]
        System.Threading.Tasks.Task<GetDbChangeLogItemsResponse> GetDbChangeLogItemsAsync(GetDbChangeLogItemsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetCars", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetCarsResponse GetCars(GetCarsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetCars", ReplyAction="*")]
        System.Threading.Tasks.Task<GetCarsResponse> GetCarsAsync(GetCarsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetCarById", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetCarByIdResponse GetCarById(GetCarByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetCarById", ReplyAction="*")]
        System.Threading.Tasks.Task<GetCarByIdResponse> GetCarByIdAsync(GetCarByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddCar", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        AddCarResponse AddCar(AddCarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddCar", ReplyAction="*")]
        System.Threading.Tasks.Task<AddCarResponse> AddCarAsync(AddCarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteCar", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        DeleteCarResponse DeleteCar(DeleteCarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteCar", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteCarResponse> DeleteCarAsync(DeleteCarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdateCar", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        UpdateCarResponse UpdateCar(UpdateCarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdateCar", ReplyAction="*")]
        System.Threading.Tasks.Task<UpdateCarResponse> UpdateCarAsync(UpdateCarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddPersonCar", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        AddPersonCarResponse AddPersonCar(AddPersonCarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddPersonCar", ReplyAction="*")]
        System.Threading.Tasks.Task<AddPersonCarResponse> AddPersonCarAsync(AddPersonCarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeletePersonCar", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        DeletePersonCarResponse DeletePersonCar(DeletePersonCarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeletePersonCar", ReplyAction="*")]
        System.Threading.Tasks.Task<DeletePersonCarResponse> DeletePersonCarAsync(DeletePersonCarRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonCars", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetPersonCarsResponse GetPersonCars(GetPersonCarsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonCars", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonCarsResponse> GetPersonCarsAsync(GetPersonCarsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetCarPersons", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetCarPersonsResponse GetCarPersons(GetCarPersonsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetCarPersons", ReplyAction="*")]
        System.Threading.Tasks.Task<GetCarPersonsResponse> GetCarPersonsAsync(GetCarPersonsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetThings", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetThingsResponse GetThings(GetThingsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetThings", ReplyAction="*")]
        System.Threading.Tasks.Task<GetThingsResponse> GetThingsAsync(GetThingsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetThingById", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetThingByIdResponse GetThingById(GetThingByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetThingById", ReplyAction="*")]
        System.Threading.Tasks.Task<GetThingByIdResponse> GetThingByIdAsync(GetThingByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddThing", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        AddThingResponse AddThing(AddThingRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddThing", ReplyAction="*")]
        System.Threading.Tasks.Task<AddThingResponse> AddThingAsync(AddThingRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteThing", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        DeleteThingResponse DeleteThing(DeleteThingRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeleteThing", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteThingResponse> DeleteThingAsync(DeleteThingRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdateThing", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        UpdateThingResponse UpdateThing(UpdateThingRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#UpdateThing", ReplyAction="*")]
        System.Threading.Tasks.Task<UpdateThingResponse> UpdateThingAsync(UpdateThingRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddPersonThing", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        AddPersonThingResponse AddPersonThing(AddPersonThingRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#AddPersonThing", ReplyAction="*")]
        System.Threading.Tasks.Task<AddPersonThingResponse> AddPersonThingAsync(AddPersonThingRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeletePersonThing", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        DeletePersonThingResponse DeletePersonThing(DeletePersonThingRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#DeletePersonThing", ReplyAction="*")]
        System.Threading.Tasks.Task<DeletePersonThingResponse> DeletePersonThingAsync(DeletePersonThingRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonThings", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetPersonThingsResponse GetPersonThings(GetPersonThingsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetPersonThings", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonThingsResponse> GetPersonThingsAsync(GetPersonThingsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetLoginToken", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetLoginTokenResponse GetLoginToken(GetLoginTokenRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetLoginToken", ReplyAction="*")]
        System.Threading.Tasks.Task<GetLoginTokenResponse> GetLoginTokenAsync(GetLoginTokenRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#ExtendTokenExpiration", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        ExtendTokenExpirationResponse ExtendTokenExpiration(ExtendTokenExpirationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#ExtendTokenExpiration", ReplyAction="*")]
        System.Threading.Tasks.Task<ExtendTokenExpirationResponse> ExtendTokenExpirationAsync(ExtendTokenExpirationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetItemsForLogin", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetItemsForLoginResponse GetItemsForLogin(GetItemsForLoginRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetItemsForLogin", ReplyAction="*")]
        System.Threading.Tasks.Task<GetItemsForLoginResponse> GetItemsForLoginAsync(GetItemsForLoginRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetItemsStates", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetItemsStatesResponse GetItemsStates(GetItemsStatesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetItemsStates", ReplyAction="*")]
        System.Threading.Tasks.Task<GetItemsStatesResponse> GetItemsStatesAsync(GetItemsStatesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#ControlItems", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        ControlItemsResponse ControlItems(ControlItemsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#ControlItems", ReplyAction="*")]
        System.Threading.Tasks.Task<ControlItemsResponse> ControlItemsAsync(ControlItemsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetADCValues", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetADCValuesResponse GetADCValues(GetADCValuesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetADCValues", ReplyAction="*")]
        System.Threading.Tasks.Task<GetADCValuesResponse> GetADCValuesAsync(GetADCValuesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetScripts", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetScriptsResponse GetScripts(GetScriptsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetScripts", ReplyAction="*")]
        System.Threading.Tasks.Task<GetScriptsResponse> GetScriptsAsync(GetScriptsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetReaderItems", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetReaderItemsResponse GetReaderItems(GetReaderItemsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetReaderItems", ReplyAction="*")]
        System.Threading.Tasks.Task<GetReaderItemsResponse> GetReaderItemsAsync(GetReaderItemsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetReaderItemsCount", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetReaderItemsCountResponse GetReaderItemsCount(GetReaderItemsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetReaderItemsCount", ReplyAction="*")]
        System.Threading.Tasks.Task<GetReaderItemsCountResponse> GetReaderItemsCountAsync(GetReaderItemsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetRecognitionChannels", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetRecognitionChannelsResponse GetRecognitionChannels(GetRecognitionChannelsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetRecognitionChannels", ReplyAction="*")]
        System.Threading.Tasks.Task<GetRecognitionChannelsResponse> GetRecognitionChannelsAsync(GetRecognitionChannelsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetRecognitionChannelsCount", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetRecognitionChannelsCountResponse GetRecognitionChannelsCount(GetRecognitionChannelsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetRecognitionChannelsCount", ReplyAction="*")]
        System.Threading.Tasks.Task<GetRecognitionChannelsCountResponse> GetRecognitionChannelsCountAsync(GetRecognitionChannelsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetRecognitionChannelById", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(Style=System.ServiceModel.OperationFormatStyle.Rpc, Use=System.ServiceModel.OperationFormatUse.Encoded)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComputer))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TComPort))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEvent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TScript))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TAccessZone))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDevice))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDeviceItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TReaderItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TItemADCValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TDbChangeLogItem))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEventType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TEntryPoint))]
        GetRecognitionChannelByIdResponse GetRecognitionChannelById(GetRecognitionChannelByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="urn:OrionProIntf-IOrionPro#GetRecognitionChannelById", ReplyAction="*")]
        System.Threading.Tasks.Task<GetRecognitionChannelByIdResponse> GetRecognitionChannelByIdAsync(GetRecognitionChannelByIdRequest request);
    }
}
