[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContract(Namespace = "http://www.rusguardsecurity.ru", ConfigurationName = "ILNetworkService")]
public interface INetworkService
{
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetPhoneNumbers", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetPhoneNumbersResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetPhoneNumbersDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    PhoneNumberInfo[] GetPhoneNumbers(SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.PhoneNumberOwner owner, System.Guid ownerId);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeeSchedulesDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeeSchedules", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeeSchedulesResponse")]
    EmployeeSchedule[] GetEmployeeSchedules(System.Guid employeeId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmailDistributionAddresses", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetEmailDistributionAddressesResponse")]
    EmailDistributionAddressInfo[] GetEmailDistributionAddresses();

    [System.ServiceModel.FaultContract(typeof(System.ArgumentException), Action = "http://www.rusguardsecurity.ru/ILDataService/SendEmailArgumentExceptionFault", Name = "ArgumentException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/SendEmailDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/SendEmail", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/SendEmailResponse")]
    void SendEmail(System.Guid emailDistributionAddressId, string subject, string message, string toEmailAddress);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetFields", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetFieldsResponse")]
    AdditionalFieldBase[] GetFields(SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.OwnerFieldType ownerType);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAdditionalFieldsValue", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAdditionalFieldsValueResponse")]
    AdditionalFieldValue[] GetAdditionalFieldsValue(SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.OwnerFieldType ownerType, System.Guid ownerId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetPhotoOrders", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetPhotoOrdersResponse")]
    PhotoOrderInfo[] GetPhotoOrders(SyteLin.RusGuard.DAL.Entities.Entity.AdditionalFields.OwnerFieldType ownerType);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetTagsByEmployeeGroupID", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetTagsByEmployeeGroupIDResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetTagsByEmployeeGroupIDDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    EmployeeGroupTagsData[] GetTagsByEmployeeGroupID(System.Guid employeeGroupID);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetTagsByAccessLevelID", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetTagsByAccessLevelIDResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetTagsByAccessLevelIDDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    AccessLevelTagsData[] GetTagsByAccessLevelID(System.Guid accessLevelID);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetTagsByResourceIDDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetTagsByResourceID", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetTagsByResourceIDResponse")]
    ResourceTagsData[] GetTagsByResourceID(System.Guid resourceID);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetTags", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetTagsResponse")]
    TagFullInfo[] GetTags();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetReactions", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetReactionsResponse")]
    ReactionSlimInfo[] GetReactions();

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetReactionFullInfoDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetReactionFullInfo", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetReactionFullInfoResponse")]
    ReactionFullInfo GetReactionFullInfo(System.Guid id);

    [System.ServiceModel.FaultContract(typeof(System.InvalidOperationException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeesOfReactionActionInvalidOperationExceptionFault", Name = "InvalidOperationException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeesOfReactionActionDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeesOfReactionAction", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeesOfReactionActionResponse")]
    System.Guid[] GetEmployeesOfReactionAction(System.Guid actionId);

    [System.ServiceModel.FaultContract(typeof(System.InvalidOperationException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeeGroupsOfReactionActionInvalidOperationExceptionFault", Name = "InvalidOperationException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeeGroupsOfReactionAction", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeeGroupsOfReactionActionResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeeGroupsOfReactionActionDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    System.Guid[] GetEmployeeGroupsOfReactionAction(System.Guid actionId);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetReactionSendSMSActionDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetReactionSendSMSAction", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetReactionSendSMSActionResponse")]
    ReactionSendSMSActionSlimInfo GetReactionSendSMSAction(System.Guid id);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetReactionSendEmailActionDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetReactionSendEmailAction", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetReactionSendEmailActionResponse")]
    ReactionSendEmailActionSlimInfo GetReactionSendEmailAction(System.Guid id);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetReactionExecuteProgramActionDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetReactionExecuteProgramAction", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetReactionExecuteProgramActionResponse")]
    ReactionExecuteProgramActionSlimInfo GetReactionExecuteProgramAction(System.Guid id);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetReactionRecordVideoActionDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetReactionRecordVideoAction", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetReactionRecordVideoActionResponse")]
    ReactionRecordVideoActionSlimInfo GetReactionRecordVideoAction(System.Guid id);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeesOfReactionEventDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.FaultContract(typeof(System.InvalidOperationException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeesOfReactionEventInvalidOperationExceptionFault", Name = "InvalidOperationException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeesOfReactionEvent", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeesOfReactionEventResponse")]
    System.Guid[] GetEmployeesOfReactionEvent(System.Guid eventId);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeeGroupsOfReactionEventDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.FaultContract(typeof(System.InvalidOperationException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeeGroupsOfReactionEventInvalidOperationExceptionFault", Name = "InvalidOperationException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeeGroupsOfReactionEvent", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeeGroupsOfReactionEventResponse")]
    System.Guid[] GetEmployeeGroupsOfReactionEvent(System.Guid eventId);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetDriversOfReactionEventDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetDriversOfReactionEvent", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetDriversOfReactionEventResponse")]
    [System.ServiceModel.FaultContract(typeof(System.InvalidOperationException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetDriversOfReactionEventInvalidOperationExceptionFault", Name = "InvalidOperationException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    System.Guid[] GetDriversOfReactionEvent(System.Guid eventId);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetLogMessageSubtypesOfReactionEventDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetLogMessageSubtypesOfReactionEvent", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetLogMessageSubtypesOfReactionEventResponse")]
    [System.ServiceModel.FaultContract(typeof(System.InvalidOperationException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetLogMessageSubtypesOfReactionEventInvalidOperationExceptionFault", Name = "InvalidOperationException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] GetLogMessageSubtypesOfReactionEvent(System.Guid id);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetSwitchedOffLogMessageSubtypesOfWorkplaceDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetSwitchedOffLogMessageSubtypesOfWorkplace", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetSwitchedOffLogMessageSubtypesOfWorkplaceResponse")]
    SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] GetSwitchedOffLogMessageSubtypesOfWorkplace(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetSwitchedOffLogDriversOfWorkplace", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetSwitchedOffLogDriversOfWorkplaceResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetSwitchedOffLogDriversOfWorkplaceDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    System.Guid[] GetSwitchedOffLogDriversOfWorkplace(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetReactionEventsFromDevices", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetReactionEventsFromDevicesResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetReactionEventsFromDevicesDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    ReactionEventsFromDevicesSlimInfo GetReactionEventsFromDevices(System.Guid id);

    [System.ServiceModel.FaultContract(typeof(System.ArgumentException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetVariableArgumentExceptionFault", Name = "ArgumentException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetVariable", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetVariableResponse")]
    VariableInfo GetVariable(string name);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetChildrenNets", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetChildrenNetsResponse")]
    NetInfo[] GetChildrenNets(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAllNets", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAllNetsResponse")]
    NetInfo[] GetAllNets();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetLocalNet", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetLocalNetResponse")]
    NetInfo GetLocalNet();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetNetServers", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetNetServersResponse")]
    ServerInfo[] GetNetServers(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetServer", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetServerResponse")]
    ServerInfo GetServer(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetRootServerDrivers", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetRootServerDriversResponse")]
    DriverFullInfo[] GetRootServerDrivers(System.Guid serverId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetServerDriversFullInfo", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetServerDriversFullInfoResponse")]
    [System.ServiceModel.FaultContract(typeof(System.ArgumentException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetServerDriversFullInfoArgumentExceptionFault", Name = "ArgumentException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    DriverFullInfo[] GetServerDriversFullInfo(System.Guid serverID, System.Nullable<System.Guid> workplaceModuleId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetNetworkChanges", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetNetworkChangesResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetNetworkChangesDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    NetworkChanges GetNetworkChanges(System.Guid connectionId);

    [System.ServiceModel.FaultContract(typeof(System.ArgumentException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetDriverArgumentExceptionFault", Name = "ArgumentException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetDriver", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetDriverResponse")]
    DriverFullInfo GetDriver(System.Guid driverID);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetLogMessageTypes", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetLogMessageTypesResponse")]
    LogMessageTypeSlimInfo[] GetLogMessageTypes();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetLogMessageSubtypes", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetLogMessageSubtypesResponse")]
    LogMessageSubtypeSlimInfo[] GetLogMessageSubtypes();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetEvents", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetEventsResponse")]
    LogData GetEvents(long fromMessageId, System.DateTime fromDateTime, System.DateTime toDateTime, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgType[] msgTypes, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] msgSubTypes, System.Guid[] subjectIDs, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogSubjectType subjectType, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMessageSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetLastEvent", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetLastEventResponse")]
    LogData GetLastEvent(SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgType[] msgTypes, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] msgSubTypes, System.Guid[] subjectIDs, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogSubjectType subjectType);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetEventsByDeviceIDs", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetEventsByDeviceIDsResponse")]
    LogData GetEventsByDeviceIDs(long fromMessageId, System.DateTime fromDateTime, System.DateTime toDateTime, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgType[] msgTypes, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] msgSubTypes, System.Guid[] deviceIDs, System.Guid[] subjectIDs, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogSubjectType subjectType, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMessageSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetLastEventByDeviceIDs", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetLastEventByDeviceIDsResponse")]
    LogData GetLastEventByDeviceIDs(SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgType[] msgTypes, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] msgSubTypes, System.Guid[] deviceIDs, System.Guid[] subjectIDs, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogSubjectType subjectType);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetEventsByDeviceTypes", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetEventsByDeviceTypesResponse")]
    LogData GetEventsByDeviceTypes(long fromMessageId, System.DateTime fromDateTime, System.DateTime toDateTime, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgType[] msgTypes, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] msgSubTypes, string[] deviceTypes, System.Guid[] subjectIDs, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogSubjectType subjectType, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMessageSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetLastEventByDeviceTypes", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetLastEventByDeviceTypesResponse")]
    LogData GetLastEventByDeviceTypes(SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgType[] msgTypes, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] msgSubTypes, string[] deviceTypes, System.Guid[] subjectIDs, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogSubjectType subjectType);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetUser", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetUserResponse")]
    User GetUser(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetUsers", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetUsersResponse")]
    UserList GetUsers(int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.Security.UserSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetUserGroup", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetUserGroupResponse")]
    [System.ServiceModel.FaultContract(typeof(System.ArgumentException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetUserGroupArgumentExceptionFault", Name = "ArgumentException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    UserGroup GetUserGroup(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetUserGroups", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetUserGroupsResponse")]
    UserGroupList GetUserGroups(int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.Security.UserGroupSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetUserGroupsByUserID", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetUserGroupsByUserIDResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetUserGroupsByUserIDDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    UserGroupList GetUserGroupsByUserID(System.Guid userID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.Security.UserGroupSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetUsersByUserGroupID", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetUsersByUserGroupIDResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetUsersByUserGroupIDDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    UserList GetUsersByUserGroupID(System.Guid userGroupID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.Security.UserSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetClaim", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetClaimResponse")]
    ClaimInfo GetClaim(System.Guid claimId);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetClaimsForUserGroupDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetClaimsForUserGroup", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetClaimsForUserGroupResponse")]
    ClaimInfo[] GetClaimsForUserGroup(System.Guid userGroupId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetClaimsForUserByUserId", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetClaimsForUserByUserIdResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetClaimsForUserByUserIdDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    ClaimInfo[] GetClaimsForUserByUserId(System.Guid userId);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetClaimsForUserByUserLoginDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.FaultContract(typeof(System.ArgumentOutOfRangeException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetClaimsForUserByUserLoginArgumentOutOfRangeExceptionFault", Name = "ArgumentOutOfRangeException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetClaimsForUserByUserLogin", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetClaimsForUserByUserLoginResponse")]
    [System.ServiceModel.FaultContract(typeof(System.ArgumentException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetClaimsForUserByUserLoginArgumentExceptionFault", Name = "ArgumentException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    ClaimInfo[] GetClaimsForUserByUserLogin(string login);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsDaySchedules", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsDaySchedulesResponse")]
    DaySchedule[] GetAcsDaySchedules();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsDaySchedulesByOwner", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsDaySchedulesByOwnerResponse")]
    DaySchedule[] GetAcsDaySchedulesByOwner(SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsScheduleOwnerType owner);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsDaySchedule", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsDayScheduleResponse")]
    DaySchedule GetAcsDaySchedule(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsDayScheduleByOwner", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsDayScheduleByOwnerResponse")]
    DaySchedule GetAcsDayScheduleByOwner(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsScheduleOwnerType owner);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsMultiDaySchedules", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsMultiDaySchedulesResponse")]
    MultiDaySchedule[] GetAcsMultiDaySchedules();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsMultiDaySchedule", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsMultiDayScheduleResponse")]
    MultiDaySchedule GetAcsMultiDaySchedule(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsWeekSlimSchedules", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsWeekSlimSchedulesResponse")]
    WeekScheduleSlim[] GetAcsWeekSlimSchedules();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsWeekFullSchedules", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsWeekFullSchedulesResponse")]
    WeekScheduleFull[] GetAcsWeekFullSchedules();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsWeekSchedule", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsWeekScheduleResponse")]
    WeekScheduleFull GetAcsWeekSchedule(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsCustomDays", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsCustomDaysResponse")]
    CustomDay[] GetAcsCustomDays();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsCustomDay", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsCustomDayResponse")]
    CustomDay GetAcsCustomDay(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsWorkDaysWithTransfer", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsWorkDaysWithTransferResponse")]
    WorkDayWithTransfer[] GetAcsWorkDaysWithTransfer();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsWorkDayWithTransfer", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsWorkDayWithTransferResponse")]
    WorkDayWithTransfer GetAcsWorkDayWithTransfer(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeePosition", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeePositionResponse")]
    EmployeePositionInfo GetEmployeePosition(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeePositions", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeePositionsResponse")]
    EmployeePositionsData GetEmployeePositions(int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.ACS.EmployeePositionSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeeGroups", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeeGroupsResponse")]
    EmployeeGroup[] GetAcsEmployeeGroups();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeeGroupsByTags", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeeGroupsByTagsResponse")]
    EmployeeGroup[] GetAcsEmployeeGroupsByTags(System.Guid[] tagsIds, bool withoutTags);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeeGroup", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeeGroupResponse")]
    EmployeeGroup GetAcsEmployeeGroup(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeeGroupsForReactionEvent", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeeGroupsForReactionEventResponse")]
    EmployeeGroupReactionInfo[] GetAcsEmployeeGroupsForReactionEvent(System.Guid reactionEventId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeeGroupsForReactionAction", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeeGroupsForReactionActionResponse")]
    EmployeeGroupReactionInfo[] GetAcsEmployeeGroupsForReactionAction(System.Guid reactionActiond);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeesByGroup", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeesByGroupResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeesByGroupDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    EmployeeSlim[] GetAcsEmployeesByGroup(System.Guid groupId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeesByGroups", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeesByGroupsResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeesByGroupsDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    EmployeeSlim[] GetAcsEmployeesByGroups(System.Guid[] groupIds);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployee", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeeResponse")]
    EmployeeFull GetAcsEmployee(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeesDocuments", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeesDocumentsResponse")]
    EmployeeDocumentsData GetAcsEmployeesDocuments(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeePhotoInfos", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeePhotoInfosResponse")]
    EmployeePhotosInfo[] GetAcsEmployeePhotoInfos(bool includeRemovedEmployees);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeePhoto", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeePhotoResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeePhotoDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.FaultContract(typeof(System.Net.WebException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeePhotoWebExceptionFault", Name = "WebException", Namespace = "http://schemas.datacontract.org/2004/07/System.Net")]
    byte[] GetAcsEmployeePhoto(System.Guid employeeId, int photoNumber);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeePhotoByTypeDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeePhotoByType", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsEmployeePhotoByTypeResponse")]
    byte[] GetAcsEmployeePhotoByType(System.Guid employeeId, int photoNumber, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.EmployeeImageType imageType);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsKeysForEmployee", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsKeysForEmployeeResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsKeysForEmployeeDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    AcsKeyInfo[] GetAcsKeysForEmployee(System.Guid employeeId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAssignedAcsKeyByKeyNumber", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAssignedAcsKeyByKeyNumberResponse")]
    AcsKeyInfo GetAssignedAcsKeyByKeyNumber(long keyNumber);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetWorkTimeTable", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetWorkTimeTableResponse")]
    WorkTimetableSlimInfo[] GetWorkTimeTable(System.Guid workScheduleId, System.DateTime filterDateTime);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeeTimeTable", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetEmployeeTimeTableResponse")]
    WorkTimetableSlimInfo[] GetEmployeeTimeTable(System.Guid employeeId, System.DateTime filterDateTime);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetDayTypesSlimInfo", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetDayTypesSlimInfoResponse")]
    DayTypeSlimInfo[] GetDayTypesSlimInfo();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetWorkSchedulesSlimInfo", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetWorkSchedulesSlimInfoResponse")]
    WorkScheduleSlimInfo[] GetWorkSchedulesSlimInfo();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetWorkZonesSlimInfo", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetWorkZonesSlimInfoResponse")]
    WorkZoneSlimInfo[] GetWorkZonesSlimInfo();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetWorkZonesAccessPoints", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetWorkZonesAccessPointsResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetWorkZonesAccessPointsDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    WorkZonesAccessPointSlimInfo[] GetWorkZonesAccessPoints(System.Guid workZoneId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsAccessLevelsSlimInfo", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsAccessLevelsSlimInfoResponse")]
    AcsAccessLevelSlimInfo[] GetAcsAccessLevelsSlimInfo();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsAccessPointDrivers", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsAccessPointDriversResponse")]
    AccessPointDriverInfo[] GetAcsAccessPointDrivers();

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsAccessPointsDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsAccessPoints", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsAccessPointsResponse")]
    AccessPointSlimInfo[] GetAcsAccessPoints(System.Guid accessLevelId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetWorkZonesByDriverID", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetWorkZonesByDriverIDResponse")]
    WorkZoneSlimInfo[] GetWorkZonesByDriverID(System.Guid driverID);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetWorkZonesByEmployeeIDDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetWorkZonesByEmployeeID", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetWorkZonesByEmployeeIDResponse")]
    WorkZonesData GetWorkZonesByEmployeeID(System.Guid employeeID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZoneSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZonesOwner workZonesOwner);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetWorkZonesByEmployeeGroupID", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetWorkZonesByEmployeeGroupIDResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetWorkZonesByEmployeeGroupIDDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    WorkZonesData GetWorkZonesByEmployeeGroupID(System.Guid employeeGroupID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZoneSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZonesOwner workZonessOwner);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetWorkSchedulesByEmployeeIDDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetWorkSchedulesByEmployeeID", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetWorkSchedulesByEmployeeIDResponse")]
    WorkSchedulesData GetWorkSchedulesByEmployeeID(System.Guid employeeID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkScheduleSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkSchedulesOwner workSchedulesOwner);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetWorkSchedulesByEmployeeGroupID", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetWorkSchedulesByEmployeeGroupIDResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetWorkSchedulesByEmployeeGroupIDDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    WorkSchedulesData GetWorkSchedulesByEmployeeGroupID(System.Guid employeeGroupID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkScheduleSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkSchedulesOwner workSchedulesOwner);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetWorkplaces", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetWorkplacesResponse")]
    WorkplaceInfo[] GetWorkplaces();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetMELREMEX_IIDKs", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetMELREMEX_IIDKsResponse")]
    MelremexIidkSlimInfo[] GetMELREMEX_IIDKs();

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetMELREMEX_Drivers", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetMELREMEX_DriversResponse")]
    DriverInfo[] GetMELREMEX_Drivers(System.Guid integrationPointId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetMELREMEX_IIDK_Slaves", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetMELREMEX_IIDK_SlavesResponse")]
    SlaveInfo[] GetMELREMEX_IIDK_Slaves(System.Guid iidkId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/Get_MELREMEX_DriverEventsPlayback", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/Get_MELREMEX_DriverEventsPlaybackResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/Get_MELREMEX_DriverEventsPlaybackDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    MelremexDriverEvent[] Get_MELREMEX_DriverEventsPlayback(int driverId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAllMaps", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAllMapsResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetAllMapsDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.FaultContract(typeof(System.InvalidOperationException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetAllMapsInvalidOperationExceptionFault", Name = "InvalidOperationException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    MapInfo[] GetAllMaps(System.Guid mapsWorkplaceModuleId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetMapById", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetMapByIdResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetMapByIdDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    MapInfo GetMapById(System.Guid id);

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetMapImageDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetMapImage", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetMapImageResponse")]
    byte[] GetMapImage(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetAcsConfiguratorSettingsByWorkplaceModule", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetAcsConfiguratorSettingsByWorkplaceModuleResponse")]
    SyteLin.RusGuard.DAL.Entities.Entity.Workplace.AcsConfiguratorInfo GetAcsConfiguratorSettingsByWorkplaceModule(System.Guid id);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetScreenLayoutForWorkplaceModule", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetScreenLayoutForWorkplaceModuleResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetScreenLayoutForWorkplaceModuleDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    ScreenLayoutInfo GetScreenLayoutForWorkplaceModule(System.Guid moduleId);

    [System.ServiceModel.FaultContract(typeof(System.InvalidOperationException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetScreenCellPhotoIdentificationContentInvalidOperationExceptionFault", Name = "InvalidOperationException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetScreenCellPhotoIdentificationContentDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetScreenCellPhotoIdentificationContent", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetScreenCellPhotoIdentificationContentResponse")]
    CellContentFotoIdentificationInfo GetScreenCellPhotoIdentificationContent(System.Guid cellId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetScreenCellCameraContent", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetScreenCellCameraContentResponse")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetScreenCellCameraContentDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.FaultContract(typeof(System.InvalidOperationException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetScreenCellCameraContentInvalidOperationExceptionFault", Name = "InvalidOperationException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    CellContentCameraInfo GetScreenCellCameraContent(System.Guid cellId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetIvideonCameraDrivers", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetIvideonCameraDriversResponse")]
    IvideonCameraDriverInfo[] GetIvideonCameraDrivers();

    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmailAddressesDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILDataService/GetEmailAddresses", ReplyAction = "http://www.rusguardsecurity.ru/ILDataService/GetEmailAddressesResponse")]
    EmailAddressInfo[] GetEmailAddresses(SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailAddressOwner owner, System.Guid ownerId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILNetworkService/Connect", ReplyAction = "http://www.rusguardsecurity.ru/ILNetworkService/ConnectResponse")]
    System.Guid Connect();

    [System.ServiceModel.FaultContract(typeof(System.ArgumentException), Action = "http://www.rusguardsecurity.ru/ILNetworkService/DisconnectArgumentExceptionFault", Name = "ArgumentException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILNetworkService/Disconnect", ReplyAction = "http://www.rusguardsecurity.ru/ILNetworkService/DisconnectResponse")]
    void Disconnect(System.Guid connectionId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILNetworkService/GetNotification", ReplyAction = "http://www.rusguardsecurity.ru/ILNetworkService/GetNotificationResponse")]
    [System.ServiceModel.FaultContract(typeof(System.TimeoutException), Action = "http://www.rusguardsecurity.ru/ILNetworkService/GetNotificationTimeoutExceptionFault", Name = "TimeoutException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    NotificationInfo GetNotification(System.Guid connectionId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILNetworkService/Process", ReplyAction = "http://www.rusguardsecurity.ru/ILNetworkService/ProcessResponse")]
    [System.ServiceModel.FaultContract(typeof(System.ArgumentException), Action = "http://www.rusguardsecurity.ru/ILNetworkService/ProcessArgumentExceptionFault", Name = "ArgumentException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.FaultContract(typeof(SyteLin.RusGuard.DAL.Entities.Exceptions.DataNotFoundException), Action = "http://www.rusguardsecurity.ru/ILNetworkService/ProcessDataNotFoundExceptionFault", Name = "DataNotFoundException", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Exceptions")]
    void Process(Operation operation, System.Guid connectionId);

    [System.ServiceModel.OperationContract(Action = "http://www.rusguardsecurity.ru/ILNetworkService/IsSessionExists", ReplyAction = "http://www.rusguardsecurity.ru/ILNetworkService/IsSessionExistsResponse")]
    bool IsSessionExists(System.Guid guid);
}
