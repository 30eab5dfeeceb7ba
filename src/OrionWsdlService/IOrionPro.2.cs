using System.ServiceModel;
using System.Threading.Tasks;

namespace OrionWsdlService
{
    [ServiceContract(ConfigurationName = "IOrionPro")]
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IOrionPro
    {
        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetReplService", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        GetReplServiceResponse GetReplService(GetReplServiceRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetReplService", ReplyAction = "*")]
        Task<GetReplServiceResponse> GetReplServiceAsync(GetReplServiceRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetServiceInfo", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetServiceInfoResponse GetServiceInfo(GetServiceInfoRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetServiceInfo", ReplyAction = "*")]
        Task<GetServiceInfoResponse> GetServiceInfoAsync(GetServiceInfoRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEventTypes", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetEventTypesResponse GetEventTypes(GetEventTypesRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEventTypes", ReplyAction = "*")]
        Task<GetEventTypesResponse> GetEventTypesAsync(GetEventTypesRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEvents", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetEventsResponse GetEvents(GetEventsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEvents", ReplyAction = "*")]
        Task<GetEventsResponse> GetEventsAsync(GetEventsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEventsCount", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetEventsCountResponse GetEventsCount(GetEventsCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEventsCount", ReplyAction = "*")]
        Task<GetEventsCountResponse> GetEventsCountAsync(GetEventsCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetAccessLevels", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetAccessLevelsResponse GetAccessLevels(GetAccessLevelsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetAccessLevels", ReplyAction = "*")]
        Task<GetAccessLevelsResponse> GetAccessLevelsAsync(GetAccessLevelsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetAccessLevelById", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetAccessLevelByIdResponse GetAccessLevelById(GetAccessLevelByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetAccessLevelById", ReplyAction = "*")]
        Task<GetAccessLevelByIdResponse> GetAccessLevelByIdAsync(GetAccessLevelByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetAccessLevelsCount", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetAccessLevelsCountResponse GetAccessLevelsCount(GetAccessLevelsCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetAccessLevelsCount", ReplyAction = "*")]
        Task<GetAccessLevelsCountResponse> GetAccessLevelsCountAsync(GetAccessLevelsCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetAccessZones", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetAccessZonesResponse GetAccessZones(GetAccessZonesRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetAccessZones", ReplyAction = "*")]
        Task<GetAccessZonesResponse> GetAccessZonesAsync(GetAccessZonesRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEntryPoints", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetEntryPointsResponse GetEntryPoints(GetEntryPointsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEntryPoints", ReplyAction = "*")]
        Task<GetEntryPointsResponse> GetEntryPointsAsync(GetEntryPointsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEntryPointsCount", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetEntryPointsCountResponse GetEntryPointsCount(GetEntryPointsCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEntryPointsCount", ReplyAction = "*")]
        Task<GetEntryPointsCountResponse> GetEntryPointsCountAsync(GetEntryPointsCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersons", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetPersonsResponse GetPersons(GetPersonsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersons", ReplyAction = "*")]
        Task<GetPersonsResponse> GetPersonsAsync(GetPersonsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonsCount", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetPersonsCountResponse GetPersonsCount(GetPersonsCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonsCount", ReplyAction = "*")]
        Task<GetPersonsCountResponse> GetPersonsCountAsync(GetPersonsCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonById", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetPersonByIdResponse GetPersonById(GetPersonByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonById", ReplyAction = "*")]
        Task<GetPersonByIdResponse> GetPersonByIdAsync(GetPersonByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonByExternalId", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetPersonByExternalIdResponse GetPersonByExternalId(GetPersonByExternalIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonByExternalId", ReplyAction = "*")]
        Task<GetPersonByExternalIdResponse> GetPersonByExternalIdAsync(GetPersonByExternalIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonByTabNumber", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetPersonByTabNumberResponse GetPersonByTabNumber(GetPersonByTabNumberRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonByTabNumber", ReplyAction = "*")]
        Task<GetPersonByTabNumberResponse> GetPersonByTabNumberAsync(GetPersonByTabNumberRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddPerson", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        AddPersonResponse AddPerson(AddPersonRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddPerson", ReplyAction = "*")]
        Task<AddPersonResponse> AddPersonAsync(AddPersonRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdatePerson", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        UpdatePersonResponse UpdatePerson(UpdatePersonRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdatePerson", ReplyAction = "*")]
        Task<UpdatePersonResponse> UpdatePersonAsync(UpdatePersonRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonPassList", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetPersonPassListResponse GetPersonPassList(GetPersonPassListRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonPassList", ReplyAction = "*")]
        Task<GetPersonPassListResponse> GetPersonPassListAsync(GetPersonPassListRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonByPass", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetPersonByPassResponse GetPersonByPass(GetPersonByPassRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonByPass", ReplyAction = "*")]
        Task<GetPersonByPassResponse> GetPersonByPassAsync(GetPersonByPassRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonPassListByPass", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetPersonPassListByPassResponse GetPersonPassListByPass(GetPersonPassListByPassRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonPassListByPass", ReplyAction = "*")]
        Task<GetPersonPassListByPassResponse> GetPersonPassListByPassAsync(GetPersonPassListByPassRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#PutPassWithAccLevels", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        PutPassWithAccLevelsResponse PutPassWithAccLevels(PutPassWithAccLevelsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#PutPassWithAccLevels", ReplyAction = "*")]
        Task<PutPassWithAccLevelsResponse> PutPassWithAccLevelsAsync(PutPassWithAccLevelsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#PutPassWithEntryPoints", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        PutPassWithEntryPointsResponse PutPassWithEntryPoints(PutPassWithEntryPointsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#PutPassWithEntryPoints", ReplyAction = "*")]
        Task<PutPassWithEntryPointsResponse> PutPassWithEntryPointsAsync(PutPassWithEntryPointsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#BlockPass", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        BlockPassResponse BlockPass(BlockPassRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#BlockPass", ReplyAction = "*")]
        Task<BlockPassResponse> BlockPassAsync(BlockPassRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#BlockPerson", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        BlockPersonResponse BlockPerson(BlockPersonRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#BlockPerson", ReplyAction = "*")]
        Task<BlockPersonResponse> BlockPersonAsync(BlockPersonRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeletePass", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        DeletePassResponse DeletePass(DeletePassRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeletePass", ReplyAction = "*")]
        Task<DeletePassResponse> DeletePassAsync(DeletePassRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeletePerson", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        DeletePersonResponse DeletePerson(DeletePersonRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeletePerson", ReplyAction = "*")]
        Task<DeletePersonResponse> DeletePersonAsync(DeletePersonRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#StopPerson", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        StopPersonResponse StopPerson(StopPersonRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#StopPerson", ReplyAction = "*")]
        Task<StopPersonResponse> StopPersonAsync(StopPersonRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetCompanies", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetCompaniesResponse GetCompanies(GetCompaniesRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetCompanies", ReplyAction = "*")]
        Task<GetCompaniesResponse> GetCompaniesAsync(GetCompaniesRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetCompanyById", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetCompanyByIdResponse GetCompanyById(GetCompanyByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetCompanyById", ReplyAction = "*")]
        Task<GetCompanyByIdResponse> GetCompanyByIdAsync(GetCompanyByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#SearchCompany", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        SearchCompanyResponse SearchCompany(SearchCompanyRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#SearchCompany", ReplyAction = "*")]
        Task<SearchCompanyResponse> SearchCompanyAsync(SearchCompanyRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#CreateCompany", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        CreateCompanyResponse CreateCompany(CreateCompanyRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#CreateCompany", ReplyAction = "*")]
        Task<CreateCompanyResponse> CreateCompanyAsync(CreateCompanyRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdateCompany", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        UpdateCompanyResponse UpdateCompany(UpdateCompanyRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdateCompany", ReplyAction = "*")]
        Task<UpdateCompanyResponse> UpdateCompanyAsync(UpdateCompanyRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteCompany", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        DeleteCompanyResponse DeleteCompany(DeleteCompanyRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteCompany", ReplyAction = "*")]
        Task<DeleteCompanyResponse> DeleteCompanyAsync(DeleteCompanyRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetDepartments", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetDepartmentsResponse GetDepartments(GetDepartmentsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetDepartments", ReplyAction = "*")]
        Task<GetDepartmentsResponse> GetDepartmentsAsync(GetDepartmentsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetDepartmentById", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetDepartmentByIdResponse GetDepartmentById(GetDepartmentByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetDepartmentById", ReplyAction = "*")]
        Task<GetDepartmentByIdResponse> GetDepartmentByIdAsync(GetDepartmentByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#SearchDepartment", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        SearchDepartmentResponse SearchDepartment(SearchDepartmentRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#SearchDepartment", ReplyAction = "*")]
        Task<SearchDepartmentResponse> SearchDepartmentAsync(SearchDepartmentRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#CreateDepartment", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        CreateDepartmentResponse CreateDepartment(CreateDepartmentRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#CreateDepartment", ReplyAction = "*")]
        Task<CreateDepartmentResponse> CreateDepartmentAsync(CreateDepartmentRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdateDepartment", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        UpdateDepartmentResponse UpdateDepartment(UpdateDepartmentRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdateDepartment", ReplyAction = "*")]
        Task<UpdateDepartmentResponse> UpdateDepartmentAsync(UpdateDepartmentRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteDepartment", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        DeleteDepartmentResponse DeleteDepartment(DeleteDepartmentRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteDepartment", ReplyAction = "*")]
        Task<DeleteDepartmentResponse> DeleteDepartmentAsync(DeleteDepartmentRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetCompanyDepartments", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetCompanyDepartmentsResponse GetCompanyDepartments(GetCompanyDepartmentsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetCompanyDepartments", ReplyAction = "*")]
        Task<GetCompanyDepartmentsResponse> GetCompanyDepartmentsAsync(GetCompanyDepartmentsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPositions", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetPositionsResponse GetPositions(GetPositionsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPositions", ReplyAction = "*")]
        Task<GetPositionsResponse> GetPositionsAsync(GetPositionsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPositionById", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetPositionByIdResponse GetPositionById(GetPositionByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPositionById", ReplyAction = "*")]
        Task<GetPositionByIdResponse> GetPositionByIdAsync(GetPositionByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#SearchPosition", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        SearchPositionResponse SearchPosition(SearchPositionRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#SearchPosition", ReplyAction = "*")]
        Task<SearchPositionResponse> SearchPositionAsync(SearchPositionRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#CreatePosition", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        CreatePositionResponse CreatePosition(CreatePositionRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#CreatePosition", ReplyAction = "*")]
        Task<CreatePositionResponse> CreatePositionAsync(CreatePositionRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdatePosition", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        UpdatePositionResponse UpdatePosition(UpdatePositionRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdatePosition", ReplyAction = "*")]
        Task<UpdatePositionResponse> UpdatePositionAsync(UpdatePositionRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeletePosition", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        DeletePositionResponse DeletePosition(DeletePositionRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeletePosition", ReplyAction = "*")]
        Task<DeletePositionResponse> DeletePositionAsync(DeletePositionRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeletePersonByPass", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        DeletePersonByPassResponse DeletePersonByPass(DeletePersonByPassRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeletePersonByPass", ReplyAction = "*")]
        Task<DeletePersonByPassResponse> DeletePersonByPassAsync(DeletePersonByPassRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#StopPersonByPass", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        StopPersonByPassResponse StopPersonByPass(StopPersonByPassRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#StopPersonByPass", ReplyAction = "*")]
        Task<StopPersonByPassResponse> StopPersonByPassAsync(StopPersonByPassRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#BlockPersonByPass", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        BlockPersonByPassResponse BlockPersonByPass(BlockPersonByPassRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#BlockPersonByPass", ReplyAction = "*")]
        Task<BlockPersonByPassResponse> BlockPersonByPassAsync(BlockPersonByPassRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#CreateTimeWindow", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        CreateTimeWindowResponse CreateTimeWindow(CreateTimeWindowRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#CreateTimeWindow", ReplyAction = "*")]
        Task<CreateTimeWindowResponse> CreateTimeWindowAsync(CreateTimeWindowRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteTimeWindow", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        DeleteTimeWindowResponse DeleteTimeWindow(DeleteTimeWindowRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteTimeWindow", ReplyAction = "*")]
        Task<DeleteTimeWindowResponse> DeleteTimeWindowAsync(DeleteTimeWindowRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetTimeWindows", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetTimeWindowsResponse GetTimeWindows(GetTimeWindowsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetTimeWindows", ReplyAction = "*")]
        Task<GetTimeWindowsResponse> GetTimeWindowsAsync(GetTimeWindowsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetTimeWindowById", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetTimeWindowByIdResponse GetTimeWindowById(GetTimeWindowByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetTimeWindowById", ReplyAction = "*")]
        Task<GetTimeWindowByIdResponse> GetTimeWindowByIdAsync(GetTimeWindowByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#EditTimeWindow", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        EditTimeWindowResponse EditTimeWindow(EditTimeWindowRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#EditTimeWindow", ReplyAction = "*")]
        Task<EditTimeWindowResponse> EditTimeWindowAsync(EditTimeWindowRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddTimeInterval", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        AddTimeIntervalResponse AddTimeInterval(AddTimeIntervalRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddTimeInterval", ReplyAction = "*")]
        Task<AddTimeIntervalResponse> AddTimeIntervalAsync(AddTimeIntervalRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#EditTimeInterval", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        EditTimeIntervalResponse EditTimeInterval(EditTimeIntervalRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#EditTimeInterval", ReplyAction = "*")]
        Task<EditTimeIntervalResponse> EditTimeIntervalAsync(EditTimeIntervalRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteTimeInterval", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        DeleteTimeIntervalResponse DeleteTimeInterval(DeleteTimeIntervalRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteTimeInterval", ReplyAction = "*")]
        Task<DeleteTimeIntervalResponse> DeleteTimeIntervalAsync(DeleteTimeIntervalRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#CreateAccessLevel", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        CreateAccessLevelResponse CreateAccessLevel(CreateAccessLevelRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#CreateAccessLevel", ReplyAction = "*")]
        Task<CreateAccessLevelResponse> CreateAccessLevelAsync(CreateAccessLevelRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteAccessLevel", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        DeleteAccessLevelResponse DeleteAccessLevel(DeleteAccessLevelRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteAccessLevel", ReplyAction = "*")]
        Task<DeleteAccessLevelResponse> DeleteAccessLevelAsync(DeleteAccessLevelRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddAccessLevelItem", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        AddAccessLevelItemResponse AddAccessLevelItem(AddAccessLevelItemRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddAccessLevelItem", ReplyAction = "*")]
        Task<AddAccessLevelItemResponse> AddAccessLevelItemAsync(AddAccessLevelItemRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#EditAccessLevelItem", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        EditAccessLevelItemResponse EditAccessLevelItem(EditAccessLevelItemRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#EditAccessLevelItem", ReplyAction = "*")]
        Task<EditAccessLevelItemResponse> EditAccessLevelItemAsync(EditAccessLevelItemRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteAccessLevelItem", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        DeleteAccessLevelItemResponse DeleteAccessLevelItem(DeleteAccessLevelItemRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteAccessLevelItem", ReplyAction = "*")]
        Task<DeleteAccessLevelItemResponse> DeleteAccessLevelItemAsync(DeleteAccessLevelItemRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#EditAccessLevel", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        EditAccessLevelResponse EditAccessLevel(EditAccessLevelRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#EditAccessLevel", ReplyAction = "*")]
        Task<EditAccessLevelResponse> EditAccessLevelAsync(EditAccessLevelRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetKeyData", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetKeyDataResponse GetKeyData(GetKeyDataRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetKeyData", ReplyAction = "*")]
        Task<GetKeyDataResponse> GetKeyDataAsync(GetKeyDataRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetKeysCount", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetKeysCountResponse GetKeysCount(GetKeysCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetKeysCount", ReplyAction = "*")]
        Task<GetKeysCountResponse> GetKeysCountAsync(GetKeysCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetKeys", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetKeysResponse GetKeys(GetKeysRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetKeys", ReplyAction = "*")]
        Task<GetKeysResponse> GetKeysAsync(GetKeysRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdateKeyData", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        UpdateKeyDataResponse UpdateKeyData(UpdateKeyDataRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdateKeyData", ReplyAction = "*")]
        Task<UpdateKeyDataResponse> UpdateKeyDataAsync(UpdateKeyDataRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetComPorts", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetComPortsResponse GetComPorts(GetComPortsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetComPorts", ReplyAction = "*")]
        Task<GetComPortsResponse> GetComPortsAsync(GetComPortsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetComputers", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetComputersResponse GetComputers(GetComputersRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetComputers", ReplyAction = "*")]
        Task<GetComputersResponse> GetComputersAsync(GetComputersRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetDevices", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetDevicesResponse GetDevices(GetDevicesRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetDevices", ReplyAction = "*")]
        Task<GetDevicesResponse> GetDevicesAsync(GetDevicesRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetDevicesItems", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetDevicesItemsResponse GetDevicesItems(GetDevicesItemsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetDevicesItems", ReplyAction = "*")]
        Task<GetDevicesItemsResponse> GetDevicesItemsAsync(GetDevicesItemsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetSections", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetSectionsResponse GetSections(GetSectionsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetSections", ReplyAction = "*")]
        Task<GetSectionsResponse> GetSectionsAsync(GetSectionsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetSectionsGroups", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetSectionsGroupsResponse GetSectionsGroups(GetSectionsGroupsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetSectionsGroups", ReplyAction = "*")]
        Task<GetSectionsGroupsResponse> GetSectionsGroupsAsync(GetSectionsGroupsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetItems", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetItemsResponse GetItems(GetItemsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetItems", ReplyAction = "*")]
        Task<GetItemsResponse> GetItemsAsync(GetItemsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetSectionsGroupsItems", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetSectionsGroupsItemsResponse GetSectionsGroupsItems(GetSectionsGroupsItemsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetSectionsGroupsItems", ReplyAction = "*")]
        Task<GetSectionsGroupsItemsResponse> GetSectionsGroupsItemsAsync(GetSectionsGroupsItemsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetSectionItems", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetSectionItemsResponse GetSectionItems(GetSectionItemsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetSectionItems", ReplyAction = "*")]
        Task<GetSectionItemsResponse> GetSectionItemsAsync(GetSectionItemsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonsWithEmptyPassList", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetPersonsWithEmptyPassListResponse GetPersonsWithEmptyPassList(GetPersonsWithEmptyPassListRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonsWithEmptyPassList", ReplyAction = "*")]
        Task<GetPersonsWithEmptyPassListResponse> GetPersonsWithEmptyPassListAsync(GetPersonsWithEmptyPassListRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#SendPasswordToEmail", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        SendPasswordToEmailResponse SendPasswordToEmail(SendPasswordToEmailRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#SendPasswordToEmail", ReplyAction = "*")]
        Task<SendPasswordToEmailResponse> SendPasswordToEmailAsync(SendPasswordToEmailRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEventsGroups", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetEventsGroupsResponse GetEventsGroups(GetEventsGroupsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEventsGroups", ReplyAction = "*")]
        Task<GetEventsGroupsResponse> GetEventsGroupsAsync(GetEventsGroupsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEventsGroupById", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetEventsGroupByIdResponse GetEventsGroupById(GetEventsGroupByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEventsGroupById", ReplyAction = "*")]
        Task<GetEventsGroupByIdResponse> GetEventsGroupByIdAsync(GetEventsGroupByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEventsGroupsByEventTypeId", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetEventsGroupsByEventTypeIdResponse GetEventsGroupsByEventTypeId(GetEventsGroupsByEventTypeIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetEventsGroupsByEventTypeId", ReplyAction = "*")]
        Task<GetEventsGroupsByEventTypeIdResponse> GetEventsGroupsByEventTypeIdAsync(GetEventsGroupsByEventTypeIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetVisits", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetVisitsResponse GetVisits(GetVisitsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetVisits", ReplyAction = "*")]
        Task<GetVisitsResponse> GetVisitsAsync(GetVisitsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetVisitById", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetVisitByIdResponse GetVisitById(GetVisitByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetVisitById", ReplyAction = "*")]
        Task<GetVisitByIdResponse> GetVisitByIdAsync(GetVisitByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddVisit", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        AddVisitResponse AddVisit(AddVisitRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddVisit", ReplyAction = "*")]
        Task<AddVisitResponse> AddVisitAsync(AddVisitRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteVisit", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        DeleteVisitResponse DeleteVisit(DeleteVisitRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteVisit", ReplyAction = "*")]
        Task<DeleteVisitResponse> DeleteVisitAsync(DeleteVisitRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdateVisit", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        UpdateVisitResponse UpdateVisit(UpdateVisitRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdateVisit", ReplyAction = "*")]
        Task<UpdateVisitResponse> UpdateVisitAsync(UpdateVisitRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetDbChangeLogItemsCount", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetDbChangeLogItemsCountResponse GetDbChangeLogItemsCount(GetDbChangeLogItemsCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetDbChangeLogItemsCount", ReplyAction = "*")]
        Task<GetDbChangeLogItemsCountResponse> GetDbChangeLogItemsCountAsync(GetDbChangeLogItemsCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetDbChangeLogItems", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetDbChangeLogItemsResponse GetDbChangeLogItems(GetDbChangeLogItemsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetDbChangeLogItems", ReplyAction = "*")]
        Task<GetDbChangeLogItemsResponse> GetDbChangeLogItemsAsync(GetDbChangeLogItemsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetCars", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetCarsResponse GetCars(GetCarsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetCars", ReplyAction = "*")]
        Task<GetCarsResponse> GetCarsAsync(GetCarsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetCarById", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetCarByIdResponse GetCarById(GetCarByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetCarById", ReplyAction = "*")]
        Task<GetCarByIdResponse> GetCarByIdAsync(GetCarByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddCar", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        AddCarResponse AddCar(AddCarRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddCar", ReplyAction = "*")]
        Task<AddCarResponse> AddCarAsync(AddCarRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteCar", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        DeleteCarResponse DeleteCar(DeleteCarRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteCar", ReplyAction = "*")]
        Task<DeleteCarResponse> DeleteCarAsync(DeleteCarRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdateCar", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        UpdateCarResponse UpdateCar(UpdateCarRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdateCar", ReplyAction = "*")]
        Task<UpdateCarResponse> UpdateCarAsync(UpdateCarRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddPersonCar", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        AddPersonCarResponse AddPersonCar(AddPersonCarRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddPersonCar", ReplyAction = "*")]
        Task<AddPersonCarResponse> AddPersonCarAsync(AddPersonCarRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeletePersonCar", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        DeletePersonCarResponse DeletePersonCar(DeletePersonCarRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeletePersonCar", ReplyAction = "*")]
        Task<DeletePersonCarResponse> DeletePersonCarAsync(DeletePersonCarRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonCars", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetPersonCarsResponse GetPersonCars(GetPersonCarsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonCars", ReplyAction = "*")]
        Task<GetPersonCarsResponse> GetPersonCarsAsync(GetPersonCarsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetCarPersons", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetCarPersonsResponse GetCarPersons(GetCarPersonsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetCarPersons", ReplyAction = "*")]
        Task<GetCarPersonsResponse> GetCarPersonsAsync(GetCarPersonsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetThings", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetThingsResponse GetThings(GetThingsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetThings", ReplyAction = "*")]
        Task<GetThingsResponse> GetThingsAsync(GetThingsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetThingById", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetThingByIdResponse GetThingById(GetThingByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetThingById", ReplyAction = "*")]
        Task<GetThingByIdResponse> GetThingByIdAsync(GetThingByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddThing", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        AddThingResponse AddThing(AddThingRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddThing", ReplyAction = "*")]
        Task<AddThingResponse> AddThingAsync(AddThingRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteThing", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        DeleteThingResponse DeleteThing(DeleteThingRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeleteThing", ReplyAction = "*")]
        Task<DeleteThingResponse> DeleteThingAsync(DeleteThingRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdateThing", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        UpdateThingResponse UpdateThing(UpdateThingRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#UpdateThing", ReplyAction = "*")]
        Task<UpdateThingResponse> UpdateThingAsync(UpdateThingRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddPersonThing", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        AddPersonThingResponse AddPersonThing(AddPersonThingRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#AddPersonThing", ReplyAction = "*")]
        Task<AddPersonThingResponse> AddPersonThingAsync(AddPersonThingRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeletePersonThing", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        DeletePersonThingResponse DeletePersonThing(DeletePersonThingRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#DeletePersonThing", ReplyAction = "*")]
        Task<DeletePersonThingResponse> DeletePersonThingAsync(DeletePersonThingRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonThings", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetPersonThingsResponse GetPersonThings(GetPersonThingsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetPersonThings", ReplyAction = "*")]
        Task<GetPersonThingsResponse> GetPersonThingsAsync(GetPersonThingsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetLoginToken", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetLoginTokenResponse GetLoginToken(GetLoginTokenRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetLoginToken", ReplyAction = "*")]
        Task<GetLoginTokenResponse> GetLoginTokenAsync(GetLoginTokenRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#ExtendTokenExpiration", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        ExtendTokenExpirationResponse ExtendTokenExpiration(ExtendTokenExpirationRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#ExtendTokenExpiration", ReplyAction = "*")]
        Task<ExtendTokenExpirationResponse> ExtendTokenExpirationAsync(ExtendTokenExpirationRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetItemsForLogin", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetItemsForLoginResponse GetItemsForLogin(GetItemsForLoginRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetItemsForLogin", ReplyAction = "*")]
        Task<GetItemsForLoginResponse> GetItemsForLoginAsync(GetItemsForLoginRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetItemsStates", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetItemsStatesResponse GetItemsStates(GetItemsStatesRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetItemsStates", ReplyAction = "*")]
        Task<GetItemsStatesResponse> GetItemsStatesAsync(GetItemsStatesRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#ControlItems", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        ControlItemsResponse ControlItems(ControlItemsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#ControlItems", ReplyAction = "*")]
        Task<ControlItemsResponse> ControlItemsAsync(ControlItemsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetADCValues", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetADCValuesResponse GetADCValues(GetADCValuesRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetADCValues", ReplyAction = "*")]
        Task<GetADCValuesResponse> GetADCValuesAsync(GetADCValuesRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetScripts", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetScriptsResponse GetScripts(GetScriptsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetScripts", ReplyAction = "*")]
        Task<GetScriptsResponse> GetScriptsAsync(GetScriptsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetReaderItems", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetReaderItemsResponse GetReaderItems(GetReaderItemsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetReaderItems", ReplyAction = "*")]
        Task<GetReaderItemsResponse> GetReaderItemsAsync(GetReaderItemsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetReaderItemsCount", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetReaderItemsCountResponse GetReaderItemsCount(GetReaderItemsCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetReaderItemsCount", ReplyAction = "*")]
        Task<GetReaderItemsCountResponse> GetReaderItemsCountAsync(GetReaderItemsCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetRecognitionChannels", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetRecognitionChannelsResponse GetRecognitionChannels(GetRecognitionChannelsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetRecognitionChannels", ReplyAction = "*")]
        Task<GetRecognitionChannelsResponse> GetRecognitionChannelsAsync(GetRecognitionChannelsRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetRecognitionChannelsCount", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetRecognitionChannelsCountResponse GetRecognitionChannelsCount(GetRecognitionChannelsCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetRecognitionChannelsCount", ReplyAction = "*")]
        Task<GetRecognitionChannelsCountResponse> GetRecognitionChannelsCountAsync(GetRecognitionChannelsCountRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetRecognitionChannelById", ReplyAction = "*")]
        [XmlSerializerFormat(Style = OperationFormatStyle.Rpc, Use = OperationFormatUse.Encoded)]
        [ServiceKnownType(typeof(TAccessZone))]
        [ServiceKnownType(typeof(TComPort))]
        [ServiceKnownType(typeof(TComputer))]
        [ServiceKnownType(typeof(TDbChangeLogItem))]
        [ServiceKnownType(typeof(TDevice))]
        [ServiceKnownType(typeof(TDeviceItem))]
        [ServiceKnownType(typeof(TEntryPoint))]
        [ServiceKnownType(typeof(TEvent))]
        [ServiceKnownType(typeof(TEventType))]
        [ServiceKnownType(typeof(TItem))]
        [ServiceKnownType(typeof(TItemADCValue))]
        [ServiceKnownType(typeof(TReaderItem))]
        [ServiceKnownType(typeof(TScript))]
        GetRecognitionChannelByIdResponse GetRecognitionChannelById(GetRecognitionChannelByIdRequest request);

        [OperationContract(Action = "urn:OrionProIntf-IOrionPro#GetRecognitionChannelById", ReplyAction = "*")]
        Task<GetRecognitionChannelByIdResponse> GetRecognitionChannelByIdAsync(GetRecognitionChannelByIdRequest request);
    }
}
