using System;
using SyteLin.BeltaNo.DAL.Entities.Entity.ACS;
using SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels;
using SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints;
using SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AcsKeys;
using SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees;
using SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule;
using SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation;
using SyteLin.BeltaNo.DAL.Entities.Entity.Log;
using SyteLin.BeltaNo.DAL.Entities.Entity.Reaction;
using SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields;
using SyteLin.BeltaNo.DAL.Entities.Entity.IvidionCamera;
using SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout;
using SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.Camera;
using SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification;
using SyteLin.BeltaNo.DAL.Entities.Entity.Security;
using SyteLin.BeltaNo.DAL.Entities.Entity.Tag;
using SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking;
using SyteLin.BeltaNo.DAL.Entities.Entity.Workplace;
using SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX;
using SyteLin.BeltaNo.DAL.Entities.Entity.Photo;
using SyteLin.BeltaNo.DAL.Entities.Notifications;
using SyteLin.BeltaNo.Net.Services.Entities;
using SyteLin.BeltaNo.DAL.Entities.Entity;
using SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.MapsWorkplace;

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace = "http://www.beltanosecurity.example", ConfigurationName = "ILNetworkService")]
public interface INetworkService
{
    [System.ServiceModel.OperationContractAttribute(Action = "http://www.beltanosecurity.example/ILDataService/GetPhoneNumbers", ReplyAction =
        "http://www.beltanosecurity.example/ILDataService/GetPhoneNumbersResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action = "http://www.beltanosecurity.example/ILDataService/GetPhoneNumbersDataNotFoundExceptionFault", Name = "DataNotFoundException",
        Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    PhoneNumberInfo[] GetPhoneNumbers(PhoneNumberOwner owner,
        System.Guid ownerId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetEmployeeSchedules", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetEmployeeSchedulesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof (SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action = "http://www.beltanosecurity.example/ILDataService/GetEmployeeSchedulesDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    AcsEmployeeSchedule[] GetEmployeeSchedules(System.Guid employeeId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetEmailDistributionAddresses", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetEmailDistributionAddressesResponse")]
    EmailDistributionAddressInfo[] GetEmailDistributionAddresses();

    [System.ServiceModel.OperationContractAttribute(Action = "http://www.beltanosecurity.example/ILDataService/SendEmail", ReplyAction =
        "http://www.beltanosecurity.example/ILDataService/SendEmailResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action = "http://www.beltanosecurity.example/ILDataService/SendEmailDataNotFoundExceptionFault", Name = "DataNotFoundException",
        Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    [System.ServiceModel.FaultContractAttribute(typeof(ArgumentException), Action =
        "http://www.beltanosecurity.example/ILDataService/SendEmailArgumentExceptionFault", Name = "ArgumentException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    void SendEmail(System.Guid emailDistributionAddressId, string subject, string message, string toEmailAddress);

    [System.ServiceModel.OperationContractAttribute(Action = "http://www.beltanosecurity.example/ILDataService/GetFields", ReplyAction =
        "http://www.beltanosecurity.example/ILDataService/GetFieldsResponse")]
    AdditionalFieldBase[] GetFields(SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields.OwnerFieldType ownerType);

    [System.ServiceModel.OperationContractAttribute(Action = "http://www.beltanosecurity.example/ILDataService/GetAdditionalFieldsValue",
        ReplyAction = "http://www.beltanosecurity.example/ILDataService/GetAdditionalFieldsValueResponse")]
    AdditionalFieldValue[] GetAdditionalFieldsValue(
        SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields.OwnerFieldType ownerType, System.Guid ownerId);

    [System.ServiceModel.OperationContractAttribute(Action = "http://www.beltanosecurity.example/ILDataService/GetPhotoOrders", ReplyAction =
        "http://www.beltanosecurity.example/ILDataService/GetPhotoOrdersResponse")]
    PhotoOrder[] GetPhotoOrders(SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields.OwnerFieldType ownerType);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetTagsByEmployeeGroupID", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetTagsByEmployeeGroupIDResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action = "http://www.beltanosecurity.example/ILDataService/GetTagsByEmployeeGroupIDDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    EmployeeGroupTagsData[] GetTagsByEmployeeGroupID(System.Guid employeeGroupID);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetTagsByAccessLevelID", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetTagsByAccessLevelIDResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action = "http://www.beltanosecurity.example/ILDataService/GetTagsByAccessLevelIDDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    AccessLevelTagsData[] GetTagsByAccessLevelID(System.Guid accessLevelID);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetTagsByResourceID", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetTagsByResourceIDResponse")]
    [System.ServiceModel.FaultContractAttribute(
        typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetTagsByResourceIDDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    ResourceTagsData[] GetTagsByResourceID(System.Guid resourceID);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetTags", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetTagsResponse")]
    TagFullInfo[] GetTags();

    [System.ServiceModel.OperationContractAttribute(Action = "http://www.beltanosecurity.example/ILDataService/GetReactions",
        ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetReactionsResponse")]
    ReactionSlimInfo[] GetReactions();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetReactionFullInfo", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetReactionFullInfoResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action = "http://www.beltanosecurity.example/ILDataService/GetReactionFullInfoDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    ReactionFullInfo GetReactionFullInfo(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetEmployeesOfReactionAction",
        ReplyAction = "http://www.beltanosecurity.example/ILDataService/GetEmployeesOfReactionActionResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(System.InvalidOperationException),
        Action = "http://www.beltanosecurity.example/ILDataService/GetEmployeesOfReactionActionInvalidOperationExceptionFault",
        Name = "InvalidOperationException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetEmployeesOfReactionActionDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    System.Guid[] GetEmployeesOfReactionAction(System.Guid actionId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetEmployeeGroupsOfReactionAction",
        ReplyAction = "http://www.beltanosecurity.example/ILDataService/GetEmployeeGroupsOfReactionActionResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(System.InvalidOperationException),
        Action = "http://www.beltanosecurity.example/ILDataService/GetEmployeeGroupsOfReactionActionInvalidOperationExceptionFault",
        Name = "InvalidOperationException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetEmployeeGroupsOfReactionActionDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    System.Guid[] GetEmployeeGroupsOfReactionAction(System.Guid actionId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetReactionSendSMSAction", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetReactionSendSMSActionResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action = "http://www.beltanosecurity.example/ILDataService/GetReactionSendSMSActionDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    ReactionSendSMSActionSlimInfo GetReactionSendSMSAction(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetReactionSendEmailAction", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetReactionSendEmailActionResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetReactionSendEmailActionDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    ReactionSendEmailActionSlimInfo GetReactionSendEmailAction(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetReactionExecuteProgramAction", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetReactionExecuteProgramActionResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetReactionExecuteProgramActionDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    ReactionExecuteProgramActionSlimInfo GetReactionExecuteProgramAction(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetReactionRecordVideoAction", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetReactionRecordVideoActionResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetReactionRecordVideoActionDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    ReactionRecordVideoActionSlimInfo GetReactionRecordVideoAction(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetEmployeesOfReactionEvent", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetEmployeesOfReactionEventResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(System.InvalidOperationException),
        Action = "http://www.beltanosecurity.example/ILDataService/GetEmployeesOfReactionEventInvalidOperationExceptionFault",
        Name = "InvalidOperationException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetEmployeesOfReactionEventDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    System.Guid[] GetEmployeesOfReactionEvent(System.Guid eventId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetEmployeeGroupsOfReactionEvent", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetEmployeeGroupsOfReactionEventResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(System.InvalidOperationException),
        Action = "http://www.beltanosecurity.example/ILDataService/GetEmployeeGroupsOfReactionEventInvalidOperationExceptionFault",
        Name = "InvalidOperationException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetEmployeeGroupsOfReactionEventDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    System.Guid[] GetEmployeeGroupsOfReactionEvent(System.Guid eventId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetDriversOfReactionEvent", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetDriversOfReactionEventResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetDriversOfReactionEventDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    [System.ServiceModel.FaultContractAttribute(typeof(System.InvalidOperationException),
        Action = "http://www.beltanosecurity.example/ILDataService/GetDriversOfReactionEventInvalidOperationExceptionFault",
        Name = "InvalidOperationException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    System.Guid[] GetDriversOfReactionEvent(System.Guid eventId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetLogMessageSubtypesOfReactionEvent",
        ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetLogMessageSubtypesOfReactionEventResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(System.InvalidOperationException),
        Action = "http://www.beltanosecurity.example/ILDataService/GetLogMessageSubtypesOfReactionEventInvalidOperationExceptionFault",
        Name = "InvalidOperationException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetLogMessageSubtypesOfReactionEventDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    LogMsgSubType[] GetLogMessageSubtypesOfReactionEvent(
        System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetSwitchedOffLogMessageSubtypesOfWorkplace", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetSwitchedOffLogMessageSubtypesOfWorkplaceResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetSwitchedOffLogMessageSubtypesOfWorkplaceDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    LogMsgSubType[] GetSwitchedOffLogMessageSubtypesOfWorkplace(
        System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetSwitchedOffLogDriversOfWorkplace", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetSwitchedOffLogDriversOfWorkplaceResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetSwitchedOffLogDriversOfWorkplaceDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    System.Guid[] GetSwitchedOffLogDriversOfWorkplace(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetReactionEventsFromDevices",
        ReplyAction = "http://www.beltanosecurity.example/ILDataService/GetReactionEventsFromDevicesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetReactionEventsFromDevicesDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    ReactionEventsFromDevicesSlimInfo GetReactionEventsFromDevices(System.Guid id);


    [System.ServiceModel.OperationContractAttribute(Action = "http://www.beltanosecurity.example/ILDataService/GetVariable",
        ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetVariableResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ArgumentException), Action =
        "http://www.beltanosecurity.example/ILDataService/GetVariableArgumentExceptionFault", Name = "ArgumentException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    VariableInfo GetVariable(string name);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetChildrenNets", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetChildrenNetsResponse")]
    LNetInfo[] GetChildrenNets(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAllNets", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAllNetsResponse")]
    LNetInfo[] GetAllNets();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetLocalNet", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetLocalNetResponse")]
    LNetInfo GetLocalNet();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetNetServers", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetNetServersResponse")]
    LServerInfo[] GetNetServers(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetServer", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetServerResponse")]
    LServerInfo GetServer(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetRootServerDrivers", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetRootServerDriversResponse")]
    LDriverFullInfo[] GetRootServerDrivers(System.Guid serverId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetServerDriversFullInfo", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetServerDriversFullInfoResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ArgumentException), Action =
        "http://www.beltanosecurity.example/ILDataService/GetServerDriversFullInfoArgumentExceptionFault",
        Name = "ArgumentException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    LDriverFullInfo[] GetServerDriversFullInfo(System.Guid serverID, System.Nullable<System.Guid> workplaceModuleId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetNetworkChanges", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetNetworkChangesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetNetworkChangesDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    LNetworkChanges GetNetworkChanges(System.Guid connectionId);


    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetDriver", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetDriverResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ArgumentException), Action =
        "http://www.beltanosecurity.example/ILDataService/GetDriverArgumentExceptionFault", Name = "ArgumentException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    LDriverFullInfo GetDriver(System.Guid driverID);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetLogMessageTypes", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetLogMessageTypesResponse")]
    LogMessageTypeSlimInfo[] GetLogMessageTypes();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetLogMessageSubtypes", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetLogMessageSubtypesResponse")]
    LogMessageSubtypeSlimInfo[] GetLogMessageSubtypes();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetEvents", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetEventsResponse")]
    LogData GetEvents(long fromMessageId, DateTime fromDateTime, DateTime toDateTime, LogMsgType[] msgTypes,
        LogMsgSubType[] msgSubTypes, System.Guid[] subjectIDs, LogSubjectType subjectType, int pageNumber, int pageSize,
        LogMessageSortedColumn sortedColumn, SortOrder sortOrder);


    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetLastEvent", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetLastEventResponse")]
    LogData GetLastEvent(LogMsgType[] msgTypes,
        LogMsgSubType[] msgSubTypes, System.Guid[] subjectIDs, LogSubjectType subjectType);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetEventsByDeviceIDs", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetEventsByDeviceIDsResponse")]
    LogData GetEventsByDeviceIDs(long fromMessageId, DateTime fromDateTime, DateTime toDateTime,
        LogMsgType[] msgTypes,
        LogMsgSubType[] msgSubTypes, System.Guid[] deviceIDs, System.Guid[] subjectIDs, LogSubjectType subjectType,
        int pageNumber, int pageSize, LogMessageSortedColumn sortedColumn, SortOrder sortOrder);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetLastEventByDeviceIDs", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetLastEventByDeviceIDsResponse")]
    LogData GetLastEventByDeviceIDs(LogMsgType[] msgTypes,
        LogMsgSubType[] msgSubTypes, System.Guid[] deviceIDs, System.Guid[] subjectIDs, LogSubjectType subjectType);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetEventsByDeviceTypes", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetEventsByDeviceTypesResponse")]
    LogData GetEventsByDeviceTypes(long fromMessageId, DateTime fromDateTime, DateTime toDateTime,
        LogMsgType[] msgTypes,
        LogMsgSubType[] msgSubTypes, string[] deviceTypes, System.Guid[] subjectIDs, LogSubjectType subjectType,
        int pageNumber, int pageSize, LogMessageSortedColumn sortedColumn, SortOrder sortOrder);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetLastEventByDeviceTypes", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetLastEventByDeviceTypesResponse")]
    LogData GetLastEventByDeviceTypes(LogMsgType[] msgTypes,
        LogMsgSubType[] msgSubTypes, string[] deviceTypes, System.Guid[] subjectIDs, LogSubjectType subjectType);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetUser", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetUserResponse")]
    LUser GetUser(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetUsers", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetUsersResponse")]
    LUsersData GetUsers(int pageNumber, int pageSize, UserSortedColumn sortedColumn, SortOrder sortOrder);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetUserGroup", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetUserGroupResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ArgumentException), Action =
        "http://www.beltanosecurity.example/ILDataService/GetUserGroupArgumentExceptionFault", Name = "ArgumentException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    LUserGroup GetUserGroup(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetUserGroups", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetUserGroupsResponse")]
    LUserGroupsData GetUserGroups(int pageNumber, int pageSize, UserGroupSortedColumn sortedColumn, SortOrder sortOrder);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetUserGroupsByUserID", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetUserGroupsByUserIDResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetUserGroupsByUserIDDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    LUserGroupsData GetUserGroupsByUserID(System.Guid userID, int pageNumber, int pageSize, UserGroupSortedColumn sortedColumn,
        SortOrder sortOrder);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetUsersByUserGroupID", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetUsersByUserGroupIDResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetUsersByUserGroupIDDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    LUsersData GetUsersByUserGroupID(System.Guid userGroupID, int pageNumber, int pageSize, UserSortedColumn sortedColumn,
        SortOrder sortOrder);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetClaim", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetClaimResponse")]
    ClaimInfo GetClaim(System.Guid claimId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetClaimsForUserGroup", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetClaimsForUserGroupResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetClaimsForUserGroupDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    ClaimInfo[] GetClaimsForUserGroup(System.Guid userGroupId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetClaimsForUserByUserId", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetClaimsForUserByUserIdResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetClaimsForUserByUserIdDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    ClaimInfo[] GetClaimsForUserByUserId(System.Guid userId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetClaimsForUserByUserLogin", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetClaimsForUserByUserLoginResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ArgumentException), Action =
        "http://www.beltanosecurity.example/ILDataService/GetClaimsForUserByUserLoginArgumentExceptionFault",
        Name = "ArgumentException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.FaultContractAttribute(typeof (ArgumentOutOfRangeException), Action =
        "http://www.beltanosecurity.example/ILDataService/GetClaimsForUserByUserLoginArgumentOutOfRangeExceptionFault",
        Name = "ArgumentOutOfRangeException", Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetClaimsForUserByUserLoginDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    ClaimInfo[] GetClaimsForUserByUserLogin(string login);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsDaySchedules", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsDaySchedulesResponse")]
    AcsDaySchedule[] GetAcsDaySchedules();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsDaySchedulesByOwner", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsDaySchedulesByOwnerResponse")]
    AcsDaySchedule[] GetAcsDaySchedulesByOwner(AcsScheduleOwnerType owner);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsDaySchedule", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsDayScheduleResponse")]
    AcsDaySchedule GetAcsDaySchedule(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsDayScheduleByOwner", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsDayScheduleByOwnerResponse")]
    AcsDaySchedule GetAcsDayScheduleByOwner(System.Guid id, AcsScheduleOwnerType owner);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsMultiDaySchedules", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsMultiDaySchedulesResponse")]
    AcsMultiDaySchedule[] GetAcsMultiDaySchedules();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsMultiDaySchedule", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsMultiDayScheduleResponse")]
    AcsMultiDaySchedule GetAcsMultiDaySchedule(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsWeekSlimSchedules", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsWeekSlimSchedulesResponse")]
    AcsWeekScheduleSlim[] GetAcsWeekSlimSchedules();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsWeekFullSchedules", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsWeekFullSchedulesResponse")]
    AcsWeekScheduleFull[] GetAcsWeekFullSchedules();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsWeekSchedule", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsWeekScheduleResponse")]
    AcsWeekScheduleFull GetAcsWeekSchedule(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsCustomDays", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsCustomDaysResponse")]
    AcsCustomDay[] GetAcsCustomDays();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsCustomDay", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsCustomDayResponse")]
    AcsCustomDay GetAcsCustomDay(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsWorkDaysWithTransfer", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsWorkDaysWithTransferResponse")]
    AcsWorkDayWithTransfer[] GetAcsWorkDaysWithTransfer();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsWorkDayWithTransfer", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsWorkDayWithTransferResponse")]
    AcsWorkDayWithTransfer GetAcsWorkDayWithTransfer(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetEmployeePosition", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetEmployeePositionResponse")]
    LEmployeePositionInfo GetEmployeePosition(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetEmployeePositions", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetEmployeePositionsResponse")]
    LEmployeePositionsData GetEmployeePositions(int pageNumber, int pageSize, EmployeePositionSortedColumn sortedColumn,
        SortOrder sortOrder);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeeGroups", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeeGroupsResponse")]
    AcsEmployeeGroup[] GetAcsEmployeeGroups();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeeGroupsByTags", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeeGroupsByTagsResponse")]
    AcsEmployeeGroup[] GetAcsEmployeeGroupsByTags(System.Guid[] tagsIds, bool withoutTags);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeeGroup", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeeGroupResponse")]
    AcsEmployeeGroup GetAcsEmployeeGroup(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeeGroupsForReactionEvent", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeeGroupsForReactionEventResponse")]
    AcsEmployeeGroupReactionInfo[] GetAcsEmployeeGroupsForReactionEvent(System.Guid reactionEventId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeeGroupsForReactionAction", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeeGroupsForReactionActionResponse")]
    AcsEmployeeGroupReactionInfo[] GetAcsEmployeeGroupsForReactionAction(System.Guid reactionActiond);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeesByGroup", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeesByGroupResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeesByGroupDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    AcsEmployeeSlim[] GetAcsEmployeesByGroup(System.Guid groupId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeesByGroups", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeesByGroupsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeesByGroupsDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    AcsEmployeeSlim[] GetAcsEmployeesByGroups(System.Guid[] groupIds);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsEmployee", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeeResponse")]
    AcsEmployeeFull GetAcsEmployee(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeesDocuments", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeesDocumentsResponse")]
    AcsEmployeeDocumentsData GetAcsEmployeesDocuments(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeePhotoInfos", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeePhotoInfosResponse")]
    AcsEmployeePhotosInfo[] GetAcsEmployeePhotoInfos(bool includeRemovedEmployees);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeePhoto", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeePhotoResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeePhotoDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    [System.ServiceModel.FaultContractAttribute(typeof(System.Net.WebException), Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeePhotoWebExceptionFault", Name = "WebException",
        Namespace = "http://schemas.datacontract.org/2004/07/System.Net")]
    byte[] GetAcsEmployeePhoto(System.Guid employeeId, int photoNumber);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeePhotoByType", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeePhotoByTypeResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetAcsEmployeePhotoByTypeDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    byte[] GetAcsEmployeePhotoByType(System.Guid employeeId, int photoNumber, EmployeeImageType imageType);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsKeysForEmployee", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsKeysForEmployeeResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetAcsKeysForEmployeeDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    AcsKeyInfo[] GetAcsKeysForEmployee(System.Guid employeeId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAssignedAcsKeyByKeyNumber", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAssignedAcsKeyByKeyNumberResponse")]
    AcsKeyInfo GetAssignedAcsKeyByKeyNumber(long keyNumber);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetWorkTimeTable", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetWorkTimeTableResponse")]
    WorkTimetableSlimInfo[] GetWorkTimeTable(System.Guid workScheduleId, DateTime filterDateTime);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetEmployeeTimeTable", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetEmployeeTimeTableResponse")]
    WorkTimetableSlimInfo[] GetEmployeeTimeTable(System.Guid employeeId, DateTime filterDateTime);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetDayTypesSlimInfo", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetDayTypesSlimInfoResponse")]
    DayTypeSlimInfo[] GetDayTypesSlimInfo();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetWorkSchedulesSlimInfo", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetWorkSchedulesSlimInfoResponse")]
    WorkScheduleSlimInfo[] GetWorkSchedulesSlimInfo();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetWorkZonesSlimInfo", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetWorkZonesSlimInfoResponse")]
    WorkZoneSlimInfo[] GetWorkZonesSlimInfo();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetWorkZonesAccessPoints", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetWorkZonesAccessPointsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetWorkZonesAccessPointsDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    WorkZonesAccessPointSlimInfo[] GetWorkZonesAccessPoints(System.Guid workZoneId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsAccessLevelsSlimInfo", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsAccessLevelsSlimInfoResponse")]
    AcsAccessLevelSlimInfo[] GetAcsAccessLevelsSlimInfo();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsAccessPointDrivers", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsAccessPointDriversResponse")]
    AcsAccessPointDriverInfo[] GetAcsAccessPointDrivers();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsAccessPoints", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsAccessPointsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetAcsAccessPointsDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    AcsAccessPointSlimInfo[] GetAcsAccessPoints(System.Guid accessLevelId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetWorkZonesByDriverID", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetWorkZonesByDriverIDResponse")]
    WorkZoneSlimInfo[] GetWorkZonesByDriverID(System.Guid driverID);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetWorkZonesByEmployeeID", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetWorkZonesByEmployeeIDResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetWorkZonesByEmployeeIDDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    WorkZonesData GetWorkZonesByEmployeeID(System.Guid employeeID, int pageNumber, int pageSize,
        WorkZoneSortedColumn sortedColumn, SortOrder sortOrder, WorkZonesOwner workZonesOwner);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetWorkZonesByEmployeeGroupID", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetWorkZonesByEmployeeGroupIDResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetWorkZonesByEmployeeGroupIDDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    WorkZonesData GetWorkZonesByEmployeeGroupID(System.Guid employeeGroupID, int pageNumber, int pageSize,
        WorkZoneSortedColumn sortedColumn,
        SortOrder sortOrder, WorkZonesOwner workZonessOwner);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetWorkSchedulesByEmployeeID", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetWorkSchedulesByEmployeeIDResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetWorkSchedulesByEmployeeIDDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    WorkSchedulesData GetWorkSchedulesByEmployeeID(System.Guid employeeID, int pageNumber, int pageSize,
        WorkScheduleSortedColumn sortedColumn, SortOrder sortOrder,
        WorkSchedulesOwner workSchedulesOwner);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetWorkSchedulesByEmployeeGroupID", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetWorkSchedulesByEmployeeGroupIDResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetWorkSchedulesByEmployeeGroupIDDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    WorkSchedulesData GetWorkSchedulesByEmployeeGroupID(System.Guid employeeGroupID, int pageNumber, int pageSize,
        WorkScheduleSortedColumn sortedColumn, SortOrder sortOrder, WorkSchedulesOwner workSchedulesOwner);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetWorkplaces", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetWorkplacesResponse")]
    WorkplaceInfo[] GetWorkplaces();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetMELREMEX_IIDKs", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetMELREMEX_IIDKsResponse")]
    MELREMEX_IIDK_SlimInfo[] GetMELREMEX_IIDKs();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetMELREMEX_Drivers", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetMELREMEX_DriversResponse")]
    MELREMEX_Driver_SlimInfo[] GetMELREMEX_Drivers(System.Guid integrationPointId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetMELREMEX_IIDK_Slaves", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetMELREMEX_IIDK_SlavesResponse")]
    MELREMEX_Slave_SlimInfo[] GetMELREMEX_IIDK_Slaves(System.Guid iidkId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/Get_MELREMEX_DriverEventsPlayback", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/Get_MELREMEX_DriverEventsPlaybackResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/Get_MELREMEX_DriverEventsPlaybackDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    MELREMEX_DriverEventPlaybackSlimInfo[] Get_MELREMEX_DriverEventsPlayback(int driverId);
    
    /*Maps wp*/
    
    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAllMaps", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAllMapsResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetAllMapsDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    [System.ServiceModel.FaultContractAttribute(typeof(System.InvalidOperationException), Action =
        "http://www.beltanosecurity.example/ILDataService/GetAllMapsInvalidOperationExceptionFault", Name =
            "InvalidOperationException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    MapInfo[] GetAllMaps(System.Guid mapsWorkplaceModuleId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetMapById", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetMapByIdResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetMapByIdDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    MapInfo GetMapById(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetMapImage", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetMapImageResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetMapImageDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    byte[] GetMapImage(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetAcsConfiguratorSettingsByWorkplaceModule", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetAcsConfiguratorSettingsByWorkplaceModuleResponse")]
    AcsConfiguratorInfo GetAcsConfiguratorSettingsByWorkplaceModule(System.Guid id);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetScreenLayoutForWorkplaceModule", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetScreenLayoutForWorkplaceModuleResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetScreenLayoutForWorkplaceModuleDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    ScreenLayoutInfo GetScreenLayoutForWorkplaceModule(System.Guid moduleId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetScreenCellPhotoIdentificationContent", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetScreenCellPhotoIdentificationContentResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(System.InvalidOperationException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetScreenCellPhotoIdentificationContentInvalidOperationExceptionFault",
        Name = "InvalidOperationException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetScreenCellPhotoIdentificationContentDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    CellContentFotoIdentificationInfo GetScreenCellPhotoIdentificationContent(System.Guid cellId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetScreenCellCameraContent", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetScreenCellCameraContentResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(System.InvalidOperationException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetScreenCellCameraContentInvalidOperationExceptionFault",
        Name = "InvalidOperationException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetScreenCellCameraContentDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    CellContentCameraInfo GetScreenCellCameraContent(System.Guid cellId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetIvideonCameraDrivers", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetIvideonCameraDriversResponse")]
    IvideonCameraDriverInfo[] GetIvideonCameraDrivers();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILDataService/GetEmailAddresses", ReplyAction =
            "http://www.beltanosecurity.example/ILDataService/GetEmailAddressesResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action =
            "http://www.beltanosecurity.example/ILDataService/GetEmailAddressesDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    EmailAddressInfo[] GetEmailAddresses(EmailAddressOwner owner, System.Guid ownerId);

    /*ILNetworkService*/

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILNetworkService/Connect", ReplyAction =
            "http://www.beltanosecurity.example/ILNetworkService/ConnectResponse")]
    System.Guid Connect();

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILNetworkService/Disconnect", ReplyAction =
            "http://www.beltanosecurity.example/ILNetworkService/DisconnectResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ArgumentException), Action =
        "http://www.beltanosecurity.example/ILNetworkService/DisconnectArgumentExceptionFault", Name = "ArgumentException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    void Disconnect(System.Guid connectionId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILNetworkService/GetNotification", ReplyAction =
            "http://www.beltanosecurity.example/ILNetworkService/GetNotificationResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(System.TimeoutException), Action =
        "http://www.beltanosecurity.example/ILNetworkService/GetNotificationTimeoutExceptionFault", Name = "TimeoutException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    NotificationInfo GetNotification(System.Guid connectionId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILNetworkService/Process", ReplyAction =
            "http://www.beltanosecurity.example/ILNetworkService/ProcessResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(ArgumentException), Action =
        "http://www.beltanosecurity.example/ILNetworkService/ProcessArgumentExceptionFault", Name = "ArgumentException",
        Namespace = "http://schemas.datacontract.org/2004/07/System")]
    [System.ServiceModel.FaultContractAttribute(
        typeof(SyteLin.BeltaNo.DAL.Entities.Exceptions.DataNotFoundException),
        Action = "http://www.beltanosecurity.example/ILNetworkService/ProcessDataNotFoundExceptionFault",
        Name = "DataNotFoundException",
        Namespace =
            "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Exceptions")]
    void Process(Operation operation, System.Guid connectionId);

    [System.ServiceModel.OperationContractAttribute(Action =
        "http://www.beltanosecurity.example/ILNetworkService/IsSessionExists", ReplyAction =
            "http://www.beltanosecurity.example/ILNetworkService/IsSessionExistsResponse")]
    bool IsSessionExists(System.Guid guid);
}
