// The service contract that LNetworkServiceClient calls and its partial pieces implement, and the request and
// response messages of those operations that stand nowhere else.
namespace CalraTec {
    using System;
    using SyteLin.RusGuard.DAL.Entities.Entity.ACS;
    using SyteLin.RusGuard.DAL.Entities.Entity.Security;
    using SyteLin.BeltaNo.DAL.Entities.Entity;
    using SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation;
    using SyteLin.BeltaNo.Net.Services.Entities;
    using SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule;
    using SyteLin.BeltaNo.DAL.Entities.Entity.Branch;
    using SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries;
    using SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX;

    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.rusguardsecurity.ru", ConfigurationName="CalraTec.ILNetworkService")]
    public interface ILNetworkService {
        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/Connect", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/ConnectResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string Connect();

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/Connect", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/ConnectResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<string> ConnectAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/Disconnect", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/DisconnectResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void Disconnect(string connectionId);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/Disconnect", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/DisconnectResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task DisconnectAsync(string connectionId);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/FindEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/FindEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        FindEmployeesResponse FindEmployees(FindEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/FindEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/FindEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<FindEmployeesResponse> FindEmployeesAsync(FindEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/FindGroups", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/FindGroupsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        FindGroupsResponse FindGroups(FindGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/FindGroups", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/FindGroupsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<FindGroupsResponse> FindGroupsAsync(FindGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/FindNotify", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/FindNotifyResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        FindNotifyResponse FindNotify(FindNotifyRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/FindNotify", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/FindNotifyResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<FindNotifyResponse> FindNotifyAsync(FindNotifyRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/FindReports", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/FindReportsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        FindReportsResponse FindReports(FindReportsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/FindReports", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/FindReportsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<FindReportsResponse> FindReportsAsync(FindReportsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/FindVehicle", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/FindVehicleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        FindVehicleResponse FindVehicle(FindVehicleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/FindVehicle", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/FindVehicleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<FindVehicleResponse> FindVehicleAsync(FindVehicleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/FindViolationByEmployee", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/FindViolationByEmployeeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        FindViolationByEmployeeResponse FindViolationByEmployee(FindViolationByEmployeeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/FindViolationByEmployee", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/FindViolationByEmployeeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<FindViolationByEmployeeResponse> FindViolationByEmployeeAsync(FindViolationByEmployeeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GeEmployeesView", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GeEmployeesViewResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GeEmployeesViewResponse GeEmployeesView(GeEmployeesViewRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GeEmployeesView", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GeEmployeesViewResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GeEmployeesViewResponse> GeEmployeesViewAsync(GeEmployeesViewRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GeEmployeesViewMetadata", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GeEmployeesViewMetadataResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GeEmployeesViewMetadataResponse GeEmployeesViewMetadata(GeEmployeesViewMetadataRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GeEmployeesViewMetadata", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GeEmployeesViewMetadataResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GeEmployeesViewMetadataResponse> GeEmployeesViewMetadataAsync(GeEmployeesViewMetadataRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GeFilteredtDrivers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GeFilteredtDriversResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GeFilteredtDriversResponse GeFilteredtDrivers(GeFilteredtDriversRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GeFilteredtDrivers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GeFilteredtDriversResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GeFilteredtDriversResponse> GeFilteredtDriversAsync(GeFilteredtDriversRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GenerateKey", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GenerateKeyResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        long GenerateKey();

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GenerateKey", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GenerateKeyResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<long> GenerateKeyAsync();

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsAccessLevelsSlimInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsAccessLevelsSlimInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsAccessLevelsSlimInfoResponse GetAcsAccessLevelsSlimInfo(GetAcsAccessLevelsSlimInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsAccessLevelsSlimInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsAccessLevelsSlimInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsAccessLevelsSlimInfoResponse> GetAcsAccessLevelsSlimInfoAsync(GetAcsAccessLevelsSlimInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsAccessPointDrivers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsAccessPointDriversResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsAccessPointDriversResponse GetAcsAccessPointDrivers(GetAcsAccessPointDriversRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsAccessPointDrivers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsAccessPointDriversResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsAccessPointDriversResponse> GetAcsAccessPointDriversAsync(GetAcsAccessPointDriversRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsAccessPoints", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsAccessPointsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsAccessPointsResponse GetAcsAccessPoints(GetAcsAccessPointsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsAccessPoints", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsAccessPointsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsAccessPointsResponse> GetAcsAccessPointsAsync(GetAcsAccessPointsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsBoxAccessElements", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsBoxAccessElementsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsBoxAccessElementsResponse GetAcsBoxAccessElements(GetAcsBoxAccessElementsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsBoxAccessElements", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsBoxAccessElementsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsBoxAccessElementsResponse> GetAcsBoxAccessElementsAsync(GetAcsBoxAccessElementsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsBoxAccessLevelsSlimInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsBoxAccessLevelsSlimInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsBoxAccessLevelsSlimInfoResponse GetAcsBoxAccessLevelsSlimInfo(GetAcsBoxAccessLevelsSlimInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsBoxAccessLevelsSlimInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsBoxAccessLevelsSlimInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsBoxAccessLevelsSlimInfoResponse> GetAcsBoxAccessLevelsSlimInfoAsync(GetAcsBoxAccessLevelsSlimInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsConfiguratorSettingsByWorkplaceModule", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsConfiguratorSettingsByWorkplaceModuleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsConfiguratorSettingsByWorkplaceModuleResponse GetAcsConfiguratorSettingsByWorkplaceModule(GetAcsConfiguratorSettingsByWorkplaceModuleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsConfiguratorSettingsByWorkplaceModule", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsConfiguratorSettingsByWorkplaceModuleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsConfiguratorSettingsByWorkplaceModuleResponse> GetAcsConfiguratorSettingsByWorkplaceModuleAsync(GetAcsConfiguratorSettingsByWorkplaceModuleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsCustomDay", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsCustomDayResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsCustomDayResponse GetAcsCustomDay(GetAcsCustomDayRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsCustomDay", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsCustomDayResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsCustomDayResponse> GetAcsCustomDayAsync(GetAcsCustomDayRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsCustomDays", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsCustomDaysResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsCustomDaysResponse GetAcsCustomDays(GetAcsCustomDaysRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsCustomDays", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsCustomDaysResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsCustomDaysResponse> GetAcsCustomDaysAsync(GetAcsCustomDaysRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDaySchedule", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDayScheduleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsDayScheduleResponse GetAcsDaySchedule(GetAcsDayScheduleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDaySchedule", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDayScheduleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsDayScheduleResponse> GetAcsDayScheduleAsync(GetAcsDayScheduleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDayScheduleByOwner", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDayScheduleByOwnerResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsDayScheduleByOwnerResponse GetAcsDayScheduleByOwner(GetAcsDayScheduleByOwnerRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDayScheduleByOwner", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDayScheduleByOwnerResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsDayScheduleByOwnerResponse> GetAcsDayScheduleByOwnerAsync(GetAcsDayScheduleByOwnerRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDaySchedules", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDaySchedulesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsDaySchedulesResponse GetAcsDaySchedules(GetAcsDaySchedulesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDaySchedules", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDaySchedulesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsDaySchedulesResponse> GetAcsDaySchedulesAsync(GetAcsDaySchedulesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDaySchedulesByOwner", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDaySchedulesByOwnerResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsDaySchedulesByOwnerResponse GetAcsDaySchedulesByOwner(GetAcsDaySchedulesByOwnerRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDaySchedulesByOwner", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsDaySchedulesByOwnerResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsDaySchedulesByOwnerResponse> GetAcsDaySchedulesByOwnerAsync(GetAcsDaySchedulesByOwnerRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployee", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeeResponse GetAcsEmployee(GetAcsEmployeeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployee", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeeResponse> GetAcsEmployeeAsync(GetAcsEmployeeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeForRemoteTerminal", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeForRemoteTerminalResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeeForRemoteTerminalResponse GetAcsEmployeeForRemoteTerminal(GetAcsEmployeeForRemoteTerminalRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeForRemoteTerminal", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeForRemoteTerminalResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeeForRemoteTerminalResponse> GetAcsEmployeeForRemoteTerminalAsync(GetAcsEmployeeForRemoteTerminalRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeeGroupResponse GetAcsEmployeeGroup(GetAcsEmployeeGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeeGroupResponse> GetAcsEmployeeGroupAsync(GetAcsEmployeeGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroups", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeeGroupsResponse GetAcsEmployeeGroups(GetAcsEmployeeGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroups", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeeGroupsResponse> GetAcsEmployeeGroupsAsync(GetAcsEmployeeGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsByTags", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsByTagsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeeGroupsByTagsResponse GetAcsEmployeeGroupsByTags(GetAcsEmployeeGroupsByTagsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsByTags", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsByTagsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeeGroupsByTagsResponse> GetAcsEmployeeGroupsByTagsAsync(GetAcsEmployeeGroupsByTagsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsForReactionAction", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsForReactionActionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeeGroupsForReactionActionResponse GetAcsEmployeeGroupsForReactionAction(GetAcsEmployeeGroupsForReactionActionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsForReactionAction", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsForReactionActionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeeGroupsForReactionActionResponse> GetAcsEmployeeGroupsForReactionActionAsync(GetAcsEmployeeGroupsForReactionActionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsForReactionEvent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsForReactionEventResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeeGroupsForReactionEventResponse GetAcsEmployeeGroupsForReactionEvent(GetAcsEmployeeGroupsForReactionEventRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsForReactionEvent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsForReactionEventResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeeGroupsForReactionEventResponse> GetAcsEmployeeGroupsForReactionEventAsync(GetAcsEmployeeGroupsForReactionEventRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsForReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsForReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeeGroupsForReportParametersResponse GetAcsEmployeeGroupsForReportParameters(GetAcsEmployeeGroupsForReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsForReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsForReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeeGroupsForReportParametersResponse> GetAcsEmployeeGroupsForReportParametersAsync(GetAcsEmployeeGroupsForReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsFull", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsFullResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeeGroupsFullResponse GetAcsEmployeeGroupsFull(GetAcsEmployeeGroupsFullRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsFull", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeGroupsFullResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeeGroupsFullResponse> GetAcsEmployeeGroupsFullAsync(GetAcsEmployeeGroupsFullRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeIDsByTableNumbers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeIDsByTableNumbersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeeIDsByTableNumbersResponse GetAcsEmployeeIDsByTableNumbers(GetAcsEmployeeIDsByTableNumbersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeIDsByTableNumbers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeeIDsByTableNumbersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeeIDsByTableNumbersResponse> GetAcsEmployeeIDsByTableNumbersAsync(GetAcsEmployeeIDsByTableNumbersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeePhoto", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeePhotoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeePhotoResponse GetAcsEmployeePhoto(GetAcsEmployeePhotoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeePhoto", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeePhotoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeePhotoResponse> GetAcsEmployeePhotoAsync(GetAcsEmployeePhotoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeePhotoByType", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeePhotoByTypeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeePhotoByTypeResponse GetAcsEmployeePhotoByType(GetAcsEmployeePhotoByTypeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeePhotoByType", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeePhotoByTypeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeePhotoByTypeResponse> GetAcsEmployeePhotoByTypeAsync(GetAcsEmployeePhotoByTypeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeePhotoInfos", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeePhotoInfosResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeePhotoInfosResponse GetAcsEmployeePhotoInfos(GetAcsEmployeePhotoInfosRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeePhotoInfos", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeePhotoInfosResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeePhotoInfosResponse> GetAcsEmployeePhotoInfosAsync(GetAcsEmployeePhotoInfosRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesResponse")]
        GetAcsEmployeesResponse GetAcsEmployees(GetAcsEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesResponse")]
        System.Threading.Tasks.Task<GetAcsEmployeesResponse> GetAcsEmployeesAsync(GetAcsEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesByGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesByGroupResponse")]
        GetAcsEmployeesByGroupResponse GetAcsEmployeesByGroup(GetAcsEmployeesByGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesByGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesByGroupResponse")]
        System.Threading.Tasks.Task<GetAcsEmployeesByGroupResponse> GetAcsEmployeesByGroupAsync(GetAcsEmployeesByGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesByGroups", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesByGroupsResponse")]
        GetAcsEmployeesByGroupsResponse GetAcsEmployeesByGroups(GetAcsEmployeesByGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesByGroups", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesByGroupsResponse")]
        System.Threading.Tasks.Task<GetAcsEmployeesByGroupsResponse> GetAcsEmployeesByGroupsAsync(GetAcsEmployeesByGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesByTableNumbers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesByTableNumbersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeesByTableNumbersResponse GetAcsEmployeesByTableNumbers(GetAcsEmployeesByTableNumbersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesByTableNumbers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesByTableNumbersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeesByTableNumbersResponse> GetAcsEmployeesByTableNumbersAsync(GetAcsEmployeesByTableNumbersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesDocuments", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesDocumentsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeesDocumentsResponse GetAcsEmployeesDocuments(GetAcsEmployeesDocumentsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesDocuments", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesDocumentsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeesDocumentsResponse> GetAcsEmployeesDocumentsAsync(GetAcsEmployeesDocumentsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesGuidsByGroups", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesGuidsByGroupsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsEmployeesGuidsByGroupsResponse GetAcsEmployeesGuidsByGroups(GetAcsEmployeesGuidsByGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesGuidsByGroups", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsEmployeesGuidsByGroupsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsEmployeesGuidsByGroupsResponse> GetAcsEmployeesGuidsByGroupsAsync(GetAcsEmployeesGuidsByGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsKeysForEmployee", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsKeysForEmployeeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsKeysForEmployeeResponse GetAcsKeysForEmployee(GetAcsKeysForEmployeeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsKeysForEmployee", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsKeysForEmployeeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsKeysForEmployeeResponse> GetAcsKeysForEmployeeAsync(GetAcsKeysForEmployeeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsKeysForEmployeeWithLost", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsKeysForEmployeeWithLostResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsKeysForEmployeeWithLostResponse GetAcsKeysForEmployeeWithLost(GetAcsKeysForEmployeeWithLostRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsKeysForEmployeeWithLost", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsKeysForEmployeeWithLostResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsKeysForEmployeeWithLostResponse> GetAcsKeysForEmployeeWithLostAsync(GetAcsKeysForEmployeeWithLostRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsKeysForEmployeeWithLostIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesResponse GetAcsKeysForEmployeeWithLostIncludeRemovedEmployees(GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsKeysForEmployeeWithLostIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesResponse> GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesAsync(GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsMultiDaySchedule", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsMultiDayScheduleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsMultiDayScheduleResponse GetAcsMultiDaySchedule(GetAcsMultiDayScheduleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsMultiDaySchedule", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsMultiDayScheduleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsMultiDayScheduleResponse> GetAcsMultiDayScheduleAsync(GetAcsMultiDayScheduleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsMultiDaySchedules", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsMultiDaySchedulesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsMultiDaySchedulesResponse GetAcsMultiDaySchedules(GetAcsMultiDaySchedulesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsMultiDaySchedules", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsMultiDaySchedulesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsMultiDaySchedulesResponse> GetAcsMultiDaySchedulesAsync(GetAcsMultiDaySchedulesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsVehicle", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsVehicleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsVehicleResponse GetAcsVehicle(GetAcsVehicleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsVehicle", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsVehicleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsVehicleResponse> GetAcsVehicleAsync(GetAcsVehicleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsVehiclesByGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsVehiclesByGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsVehiclesByGroupResponse GetAcsVehiclesByGroup(GetAcsVehiclesByGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsVehiclesByGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsVehiclesByGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsVehiclesByGroupResponse> GetAcsVehiclesByGroupAsync(GetAcsVehiclesByGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsVehiclesGuidsByGroups", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsVehiclesGuidsByGroupsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsVehiclesGuidsByGroupsResponse GetAcsVehiclesGuidsByGroups(GetAcsVehiclesGuidsByGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsVehiclesGuidsByGroups", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsVehiclesGuidsByGroupsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsVehiclesGuidsByGroupsResponse> GetAcsVehiclesGuidsByGroupsAsync(GetAcsVehiclesGuidsByGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWeekFullSchedules", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWeekFullSchedulesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsWeekFullSchedulesResponse GetAcsWeekFullSchedules(GetAcsWeekFullSchedulesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWeekFullSchedules", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWeekFullSchedulesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsWeekFullSchedulesResponse> GetAcsWeekFullSchedulesAsync(GetAcsWeekFullSchedulesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWeekSchedule", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWeekScheduleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsWeekScheduleResponse GetAcsWeekSchedule(GetAcsWeekScheduleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWeekSchedule", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWeekScheduleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsWeekScheduleResponse> GetAcsWeekScheduleAsync(GetAcsWeekScheduleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWeekSlimSchedules", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWeekSlimSchedulesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsWeekSlimSchedulesResponse GetAcsWeekSlimSchedules(GetAcsWeekSlimSchedulesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWeekSlimSchedules", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWeekSlimSchedulesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsWeekSlimSchedulesResponse> GetAcsWeekSlimSchedulesAsync(GetAcsWeekSlimSchedulesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWorkDayWithTransfer", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWorkDayWithTransferResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsWorkDayWithTransferResponse GetAcsWorkDayWithTransfer(GetAcsWorkDayWithTransferRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWorkDayWithTransfer", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWorkDayWithTransferResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsWorkDayWithTransferResponse> GetAcsWorkDayWithTransferAsync(GetAcsWorkDayWithTransferRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWorkDaysWithTransfer", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWorkDaysWithTransferResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAcsWorkDaysWithTransferResponse GetAcsWorkDaysWithTransfer(GetAcsWorkDaysWithTransferRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWorkDaysWithTransfer", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAcsWorkDaysWithTransferResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAcsWorkDaysWithTransferResponse> GetAcsWorkDaysWithTransferAsync(GetAcsWorkDaysWithTransferRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFields", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFieldsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAdditionalFieldsResponse GetAdditionalFields(GetAdditionalFieldsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFields", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFieldsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAdditionalFieldsResponse> GetAdditionalFieldsAsync(GetAdditionalFieldsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFieldsForOwners", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFieldsForOwnersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAdditionalFieldsForOwnersResponse GetAdditionalFieldsForOwners(GetAdditionalFieldsForOwnersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFieldsForOwners", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFieldsForOwnersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAdditionalFieldsForOwnersResponse> GetAdditionalFieldsForOwnersAsync(GetAdditionalFieldsForOwnersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFieldsValue", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFieldsValueResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAdditionalFieldsValueResponse GetAdditionalFieldsValue(GetAdditionalFieldsValueRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFieldsValue", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFieldsValueResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAdditionalFieldsValueResponse> GetAdditionalFieldsValueAsync(GetAdditionalFieldsValueRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFieldsValueForOwners", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFieldsValueForOwnersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAdditionalFieldsValueForOwnersResponse GetAdditionalFieldsValueForOwners(GetAdditionalFieldsValueForOwnersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFieldsValueForOwners", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAdditionalFieldsValueForOwnersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAdditionalFieldsValueForOwnersResponse> GetAdditionalFieldsValueForOwnersAsync(GetAdditionalFieldsValueForOwnersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAlcoGroupsSlimInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAlcoGroupsSlimInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAlcoGroupsSlimInfoResponse GetAlcoGroupsSlimInfo(GetAlcoGroupsSlimInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAlcoGroupsSlimInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAlcoGroupsSlimInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAlcoGroupsSlimInfoResponse> GetAlcoGroupsSlimInfoAsync(GetAlcoGroupsSlimInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAllBranch", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAllBranchResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAllBranchResponse GetAllBranch(GetAllBranchRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAllBranch", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAllBranchResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAllBranchResponse> GetAllBranchAsync(GetAllBranchRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAllMaps", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAllMapsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAllMapsResponse GetAllMaps(GetAllMapsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAllMaps", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAllMapsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAllMapsResponse> GetAllMapsAsync(GetAllMapsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAllNets", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAllNetsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAllNetsResponse GetAllNets(GetAllNetsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAllNets", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAllNetsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAllNetsResponse> GetAllNetsAsync(GetAllNetsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAssignedAcsKeyByKeyNumber", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAssignedAcsKeyByKeyNumberResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetAssignedAcsKeyByKeyNumberResponse GetAssignedAcsKeyByKeyNumber(GetAssignedAcsKeyByKeyNumberRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetAssignedAcsKeyByKeyNumber", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetAssignedAcsKeyByKeyNumberResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetAssignedAcsKeyByKeyNumberResponse> GetAssignedAcsKeyByKeyNumberAsync(GetAssignedAcsKeyByKeyNumberRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetBranch", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetBranchResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetBranchResponse GetBranch(GetBranchRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetBranch", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetBranchResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetBranchResponse> GetBranchAsync(GetBranchRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetBranchOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetBranchOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetBranchOfReportParametersResponse GetBranchOfReportParameters(GetBranchOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetBranchOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetBranchOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetBranchOfReportParametersResponse> GetBranchOfReportParametersAsync(GetBranchOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetCardType", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetCardTypeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetCardTypeResponse GetCardType(GetCardTypeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetCardType", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetCardTypeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetCardTypeResponse> GetCardTypeAsync(GetCardTypeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetCardTypes", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetCardTypesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetCardTypesResponse GetCardTypes(GetCardTypesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetCardTypes", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetCardTypesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetCardTypesResponse> GetCardTypesAsync(GetCardTypesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetChildrenNets", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetChildrenNetsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetChildrenNetsResponse GetChildrenNets(GetChildrenNetsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetChildrenNets", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetChildrenNetsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetChildrenNetsResponse> GetChildrenNetsAsync(GetChildrenNetsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetClaim", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetClaimResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetClaimResponse GetClaim(GetClaimRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetClaim", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetClaimResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetClaimResponse> GetClaimAsync(GetClaimRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetClaimsForUserByUserId", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetClaimsForUserByUserIdResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetClaimsForUserByUserIdResponse GetClaimsForUserByUserId(GetClaimsForUserByUserIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetClaimsForUserByUserId", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetClaimsForUserByUserIdResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetClaimsForUserByUserIdResponse> GetClaimsForUserByUserIdAsync(GetClaimsForUserByUserIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetClaimsForUserByUserLogin", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetClaimsForUserByUserLoginResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetClaimsForUserByUserLoginResponse GetClaimsForUserByUserLogin(GetClaimsForUserByUserLoginRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetClaimsForUserByUserLogin", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetClaimsForUserByUserLoginResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetClaimsForUserByUserLoginResponse> GetClaimsForUserByUserLoginAsync(GetClaimsForUserByUserLoginRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetClaimsForUserGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetClaimsForUserGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetClaimsForUserGroupResponse GetClaimsForUserGroup(GetClaimsForUserGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetClaimsForUserGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetClaimsForUserGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetClaimsForUserGroupResponse> GetClaimsForUserGroupAsync(GetClaimsForUserGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetDayTypesSlimInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetDayTypesSlimInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetDayTypesSlimInfoResponse GetDayTypesSlimInfo(GetDayTypesSlimInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetDayTypesSlimInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetDayTypesSlimInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetDayTypesSlimInfoResponse> GetDayTypesSlimInfoAsync(GetDayTypesSlimInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetDictionaryElement", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetDictionaryElementResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetDictionaryElementResponse GetDictionaryElement(GetDictionaryElementRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetDictionaryElement", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetDictionaryElementResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetDictionaryElementResponse> GetDictionaryElementAsync(GetDictionaryElementRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetDictionaryElements", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetDictionaryElementsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetDictionaryElementsResponse GetDictionaryElements(GetDictionaryElementsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetDictionaryElements", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetDictionaryElementsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetDictionaryElementsResponse> GetDictionaryElementsAsync(GetDictionaryElementsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetDriver", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetDriverResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetDriverResponse GetDriver(GetDriverRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetDriver", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetDriverResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetDriverResponse> GetDriverAsync(GetDriverRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetDriversByType", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetDriversByTypeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetDriversByTypeResponse GetDriversByType(GetDriversByTypeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetDriversByType", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetDriversByTypeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetDriversByTypeResponse> GetDriversByTypeAsync(GetDriversByTypeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetDriversOfReactionEvent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetDriversOfReactionEventResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetDriversOfReactionEventResponse GetDriversOfReactionEvent(GetDriversOfReactionEventRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetDriversOfReactionEvent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetDriversOfReactionEventResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetDriversOfReactionEventResponse> GetDriversOfReactionEventAsync(GetDriversOfReactionEventRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetDriversOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetDriversOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetDriversOfReportParametersResponse GetDriversOfReportParameters(GetDriversOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetDriversOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetDriversOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetDriversOfReportParametersResponse> GetDriversOfReportParametersAsync(GetDriversOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmailAddresses", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmailAddressesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmailAddressesResponse GetEmailAddresses(GetEmailAddressesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmailAddresses", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmailAddressesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmailAddressesResponse> GetEmailAddressesAsync(GetEmailAddressesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmailAddressesIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmailAddressesIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmailAddressesIncludeRemovedEmployeesResponse GetEmailAddressesIncludeRemovedEmployees(GetEmailAddressesIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmailAddressesIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmailAddressesIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmailAddressesIncludeRemovedEmployeesResponse> GetEmailAddressesIncludeRemovedEmployeesAsync(GetEmailAddressesIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmailDistributionAddresses", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmailDistributionAddressesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmailDistributionAddressesResponse GetEmailDistributionAddresses(GetEmailDistributionAddressesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmailDistributionAddresses", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmailDistributionAddressesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmailDistributionAddressesResponse> GetEmailDistributionAddressesAsync(GetEmailDistributionAddressesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFaceById", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFaceByIdResponse")]
        GetEmployeeFaceByIdResponse GetEmployeeFaceById(GetEmployeeFaceByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFaceById", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFaceByIdResponse")]
        System.Threading.Tasks.Task<GetEmployeeFaceByIdResponse> GetEmployeeFaceByIdAsync(GetEmployeeFaceByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFaces", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFacesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeeFacesResponse GetEmployeeFaces(GetEmployeeFacesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFaces", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFacesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeeFacesResponse> GetEmployeeFacesAsync(GetEmployeeFacesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFacesFull", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFacesFullResponse")]
        GetEmployeeFacesFullResponse GetEmployeeFacesFull(GetEmployeeFacesFullRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFacesFull", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFacesFullResponse")]
        System.Threading.Tasks.Task<GetEmployeeFacesFullResponse> GetEmployeeFacesFullAsync(GetEmployeeFacesFullRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFacesIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFacesIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeeFacesIncludeRemovedEmployeesResponse GetEmployeeFacesIncludeRemovedEmployees(GetEmployeeFacesIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFacesIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeFacesIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeeFacesIncludeRemovedEmployeesResponse> GetEmployeeFacesIncludeRemovedEmployeesAsync(GetEmployeeFacesIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeForAlcoGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeForAlcoGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeeForAlcoGroupResponse GetEmployeeForAlcoGroup(GetEmployeeForAlcoGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeForAlcoGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeForAlcoGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeeForAlcoGroupResponse> GetEmployeeForAlcoGroupAsync(GetEmployeeForAlcoGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsForAlcoGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsForAlcoGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeeGroupsForAlcoGroupResponse GetEmployeeGroupsForAlcoGroup(GetEmployeeGroupsForAlcoGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsForAlcoGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsForAlcoGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeeGroupsForAlcoGroupResponse> GetEmployeeGroupsForAlcoGroupAsync(GetEmployeeGroupsForAlcoGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsOfReactionAction", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsOfReactionActionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeeGroupsOfReactionActionResponse GetEmployeeGroupsOfReactionAction(GetEmployeeGroupsOfReactionActionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsOfReactionAction", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsOfReactionActionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeeGroupsOfReactionActionResponse> GetEmployeeGroupsOfReactionActionAsync(GetEmployeeGroupsOfReactionActionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsOfReactionEvent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsOfReactionEventResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeeGroupsOfReactionEventResponse GetEmployeeGroupsOfReactionEvent(GetEmployeeGroupsOfReactionEventRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsOfReactionEvent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsOfReactionEventResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeeGroupsOfReactionEventResponse> GetEmployeeGroupsOfReactionEventAsync(GetEmployeeGroupsOfReactionEventRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeeGroupsOfReportParametersResponse GetEmployeeGroupsOfReportParameters(GetEmployeeGroupsOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeGroupsOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeeGroupsOfReportParametersResponse> GetEmployeeGroupsOfReportParametersAsync(GetEmployeeGroupsOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePageForAlcoGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePageForAlcoGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeePageForAlcoGroupResponse GetEmployeePageForAlcoGroup(GetEmployeePageForAlcoGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePageForAlcoGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePageForAlcoGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeePageForAlcoGroupResponse> GetEmployeePageForAlcoGroupAsync(GetEmployeePageForAlcoGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePosition", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePositionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeePositionResponse GetEmployeePosition(GetEmployeePositionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePosition", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePositionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeePositionResponse> GetEmployeePositionAsync(GetEmployeePositionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePositions", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePositionsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeePositionsResponse GetEmployeePositions(GetEmployeePositionsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePositions", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePositionsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeePositionsResponse> GetEmployeePositionsAsync(GetEmployeePositionsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePositionsForIncident", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePositionsForIncidentResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeePositionsForIncidentResponse GetEmployeePositionsForIncident(GetEmployeePositionsForIncidentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePositionsForIncident", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePositionsForIncidentResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeePositionsForIncidentResponse> GetEmployeePositionsForIncidentAsync(GetEmployeePositionsForIncidentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePostionsForAlcoGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePostionsForAlcoGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeePostionsForAlcoGroupResponse GetEmployeePostionsForAlcoGroup(GetEmployeePostionsForAlcoGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePostionsForAlcoGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeePostionsForAlcoGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeePostionsForAlcoGroupResponse> GetEmployeePostionsForAlcoGroupAsync(GetEmployeePostionsForAlcoGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeSchedules", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeSchedulesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeeSchedulesResponse GetEmployeeSchedules(GetEmployeeSchedulesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeSchedules", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeSchedulesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeeSchedulesResponse> GetEmployeeSchedulesAsync(GetEmployeeSchedulesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeSchedulesIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeSchedulesIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeeSchedulesIncludeRemovedEmployeesResponse GetEmployeeSchedulesIncludeRemovedEmployees(GetEmployeeSchedulesIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeSchedulesIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeSchedulesIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeeSchedulesIncludeRemovedEmployeesResponse> GetEmployeeSchedulesIncludeRemovedEmployeesAsync(GetEmployeeSchedulesIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeTimeTable", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeTimeTableResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeeTimeTableResponse GetEmployeeTimeTable(GetEmployeeTimeTableRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeTimeTable", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeeTimeTableResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeeTimeTableResponse> GetEmployeeTimeTableAsync(GetEmployeeTimeTableRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesByAccessLevel", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesByAccessLevelResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeesByAccessLevelResponse GetEmployeesByAccessLevel(GetEmployeesByAccessLevelRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesByAccessLevel", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesByAccessLevelResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeesByAccessLevelResponse> GetEmployeesByAccessLevelAsync(GetEmployeesByAccessLevelRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesOfReactionAction", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesOfReactionActionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeesOfReactionActionResponse GetEmployeesOfReactionAction(GetEmployeesOfReactionActionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesOfReactionAction", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesOfReactionActionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeesOfReactionActionResponse> GetEmployeesOfReactionActionAsync(GetEmployeesOfReactionActionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesOfReactionEvent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesOfReactionEventResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeesOfReactionEventResponse GetEmployeesOfReactionEvent(GetEmployeesOfReactionEventRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesOfReactionEvent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesOfReactionEventResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeesOfReactionEventResponse> GetEmployeesOfReactionEventAsync(GetEmployeesOfReactionEventRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEmployeesOfReportParametersResponse GetEmployeesOfReportParameters(GetEmployeesOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEmployeesOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEmployeesOfReportParametersResponse> GetEmployeesOfReportParametersAsync(GetEmployeesOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEvents", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEventsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEventsResponse GetEvents(GetEventsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEvents", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEventsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEventsResponse> GetEventsAsync(GetEventsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEventsByDeviceIDs", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEventsByDeviceIDsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEventsByDeviceIDsResponse GetEventsByDeviceIDs(GetEventsByDeviceIDsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEventsByDeviceIDs", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEventsByDeviceIDsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEventsByDeviceIDsResponse> GetEventsByDeviceIDsAsync(GetEventsByDeviceIDsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEventsByDeviceTypes", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEventsByDeviceTypesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetEventsByDeviceTypesResponse GetEventsByDeviceTypes(GetEventsByDeviceTypesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetEventsByDeviceTypes", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetEventsByDeviceTypesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetEventsByDeviceTypesResponse> GetEventsByDeviceTypesAsync(GetEventsByDeviceTypesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFolderForEmployeeGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFolderForEmployeeGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetFavoriteFolderForEmployeeGroupResponse GetFavoriteFolderForEmployeeGroup(GetFavoriteFolderForEmployeeGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFolderForEmployeeGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFolderForEmployeeGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetFavoriteFolderForEmployeeGroupResponse> GetFavoriteFolderForEmployeeGroupAsync(GetFavoriteFolderForEmployeeGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFolderForEmployeeGroupByWorkplace", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFolderForEmployeeGroupByWorkplaceResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetFavoriteFolderForEmployeeGroupByWorkplaceResponse GetFavoriteFolderForEmployeeGroupByWorkplace(GetFavoriteFolderForEmployeeGroupByWorkplaceRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFolderForEmployeeGroupByWorkplace", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFolderForEmployeeGroupByWorkplaceResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetFavoriteFolderForEmployeeGroupByWorkplaceResponse> GetFavoriteFolderForEmployeeGroupByWorkplaceAsync(GetFavoriteFolderForEmployeeGroupByWorkplaceRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFolders", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFoldersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetFavoriteFoldersResponse GetFavoriteFolders(GetFavoriteFoldersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFolders", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFoldersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetFavoriteFoldersResponse> GetFavoriteFoldersAsync(GetFavoriteFoldersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFoldersByWorkplace", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFoldersByWorkplaceResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetFavoriteFoldersByWorkplaceResponse GetFavoriteFoldersByWorkplace(GetFavoriteFoldersByWorkplaceRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFoldersByWorkplace", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFoldersByWorkplaceResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetFavoriteFoldersByWorkplaceResponse> GetFavoriteFoldersByWorkplaceAsync(GetFavoriteFoldersByWorkplaceRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFoldersWithEmployeeGroups", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFoldersWithEmployeeGroupsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetFavoriteFoldersWithEmployeeGroupsResponse GetFavoriteFoldersWithEmployeeGroups(GetFavoriteFoldersWithEmployeeGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFoldersWithEmployeeGroups", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFoldersWithEmployeeGroupsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetFavoriteFoldersWithEmployeeGroupsResponse> GetFavoriteFoldersWithEmployeeGroupsAsync(GetFavoriteFoldersWithEmployeeGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFoldersWithEmployeeGroupsByWorkplace", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFoldersWithEmployeeGroupsByWorkplaceResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetFavoriteFoldersWithEmployeeGroupsByWorkplaceResponse GetFavoriteFoldersWithEmployeeGroupsByWorkplace(GetFavoriteFoldersWithEmployeeGroupsByWorkplaceRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFoldersWithEmployeeGroupsByWorkplace", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFavoriteFoldersWithEmployeeGroupsByWorkplaceResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetFavoriteFoldersWithEmployeeGroupsByWorkplaceResponse> GetFavoriteFoldersWithEmployeeGroupsByWorkplaceAsync(GetFavoriteFoldersWithEmployeeGroupsByWorkplaceRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFields", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFieldsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetFieldsResponse GetFields(GetFieldsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFields", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFieldsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetFieldsResponse> GetFieldsAsync(GetFieldsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFilterTags", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFilterTagsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetFilterTagsResponse GetFilterTags(GetFilterTagsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFilterTags", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFilterTagsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetFilterTagsResponse> GetFilterTagsAsync(GetFilterTagsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFilterTagsByResourceID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFilterTagsByResourceIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetFilterTagsByResourceIDResponse GetFilterTagsByResourceID(GetFilterTagsByResourceIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFilterTagsByResourceID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFilterTagsByResourceIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetFilterTagsByResourceIDResponse> GetFilterTagsByResourceIDAsync(GetFilterTagsByResourceIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFilterTagsForResources", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFilterTagsForResourcesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetFilterTagsForResourcesResponse GetFilterTagsForResources(GetFilterTagsForResourcesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFilterTagsForResources", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFilterTagsForResourcesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetFilterTagsForResourcesResponse> GetFilterTagsForResourcesAsync(GetFilterTagsForResourcesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFilteredEvents", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFilteredEventsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetFilteredEventsResponse GetFilteredEvents(GetFilteredEventsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetFilteredEvents", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetFilteredEventsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetFilteredEventsResponse> GetFilteredEventsAsync(GetFilteredEventsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetIncident", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetIncidentResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetIncidentResponse GetIncident(GetIncidentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetIncident", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetIncidentResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetIncidentResponse> GetIncidentAsync(GetIncidentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetIncidentTemplates", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetIncidentTemplatesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetIncidentTemplatesResponse GetIncidentTemplates(GetIncidentTemplatesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetIncidentTemplates", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetIncidentTemplatesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetIncidentTemplatesResponse> GetIncidentTemplatesAsync(GetIncidentTemplatesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetIncidentTypeOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetIncidentTypeOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetIncidentTypeOfReportParametersResponse GetIncidentTypeOfReportParameters(GetIncidentTypeOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetIncidentTypeOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetIncidentTypeOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetIncidentTypeOfReportParametersResponse> GetIncidentTypeOfReportParametersAsync(GetIncidentTypeOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetIncidents", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetIncidentsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetIncidentsResponse GetIncidents(GetIncidentsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetIncidents", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetIncidentsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetIncidentsResponse> GetIncidentsAsync(GetIncidentsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetIvideonCameraDrivers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetIvideonCameraDriversResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetIvideonCameraDriversResponse GetIvideonCameraDrivers(GetIvideonCameraDriversRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetIvideonCameraDrivers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetIvideonCameraDriversResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetIvideonCameraDriversResponse> GetIvideonCameraDriversAsync(GetIvideonCameraDriversRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetKeyByUid", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetKeyByUidResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetKeyByUidResponse GetKeyByUid(GetKeyByUidRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetKeyByUid", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetKeyByUidResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetKeyByUidResponse> GetKeyByUidAsync(GetKeyByUidRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLastEvent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLastEventResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetLastEventResponse GetLastEvent(GetLastEventRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLastEvent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLastEventResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetLastEventResponse> GetLastEventAsync(GetLastEventRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLastEventByDeviceIDs", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLastEventByDeviceIDsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetLastEventByDeviceIDsResponse GetLastEventByDeviceIDs(GetLastEventByDeviceIDsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLastEventByDeviceIDs", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLastEventByDeviceIDsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetLastEventByDeviceIDsResponse> GetLastEventByDeviceIDsAsync(GetLastEventByDeviceIDsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLastEventByDeviceTypes", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLastEventByDeviceTypesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetLastEventByDeviceTypesResponse GetLastEventByDeviceTypes(GetLastEventByDeviceTypesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLastEventByDeviceTypes", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLastEventByDeviceTypesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetLastEventByDeviceTypesResponse> GetLastEventByDeviceTypesAsync(GetLastEventByDeviceTypesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLicense", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLicenseResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetLicenseResponse GetLicense(GetLicenseRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLicense", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLicenseResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetLicenseResponse> GetLicenseAsync(GetLicenseRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetListAcsEmployeesByGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetListAcsEmployeesByGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetListAcsEmployeesByGroupResponse GetListAcsEmployeesByGroup(GetListAcsEmployeesByGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetListAcsEmployeesByGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetListAcsEmployeesByGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetListAcsEmployeesByGroupResponse> GetListAcsEmployeesByGroupAsync(GetListAcsEmployeesByGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLocalNet", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLocalNetResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetLocalNetResponse GetLocalNet(GetLocalNetRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLocalNet", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLocalNetResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetLocalNetResponse> GetLocalNetAsync(GetLocalNetRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageSubtypes", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageSubtypesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetLogMessageSubtypesResponse GetLogMessageSubtypes(GetLogMessageSubtypesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageSubtypes", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageSubtypesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetLogMessageSubtypesResponse> GetLogMessageSubtypesAsync(GetLogMessageSubtypesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageSubtypesOfReactionEvent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageSubtypesOfReactionEventResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetLogMessageSubtypesOfReactionEventResponse GetLogMessageSubtypesOfReactionEvent(GetLogMessageSubtypesOfReactionEventRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageSubtypesOfReactionEvent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageSubtypesOfReactionEventResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetLogMessageSubtypesOfReactionEventResponse> GetLogMessageSubtypesOfReactionEventAsync(GetLogMessageSubtypesOfReactionEventRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageSubtypesOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageSubtypesOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetLogMessageSubtypesOfReportParametersResponse GetLogMessageSubtypesOfReportParameters(GetLogMessageSubtypesOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageSubtypesOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageSubtypesOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetLogMessageSubtypesOfReportParametersResponse> GetLogMessageSubtypesOfReportParametersAsync(GetLogMessageSubtypesOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageTypes", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageTypesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetLogMessageTypesResponse GetLogMessageTypes(GetLogMessageTypesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageTypes", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetLogMessageTypesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetLogMessageTypesResponse> GetLogMessageTypesAsync(GetLogMessageTypesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_Drivers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_DriversResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetMELREMEX_DriversResponse GetMELREMEX_Drivers(GetMELREMEX_DriversRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_Drivers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_DriversResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetMELREMEX_DriversResponse> GetMELREMEX_DriversAsync(GetMELREMEX_DriversRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_IIDK_Slaves", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_IIDK_SlavesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetMELREMEX_IIDK_SlavesResponse GetMELREMEX_IIDK_Slaves(GetMELREMEX_IIDK_SlavesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_IIDK_Slaves", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_IIDK_SlavesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetMELREMEX_IIDK_SlavesResponse> GetMELREMEX_IIDK_SlavesAsync(GetMELREMEX_IIDK_SlavesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_IIDKs", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_IIDKsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetMELREMEX_IIDKsResponse GetMELREMEX_IIDKs(GetMELREMEX_IIDKsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_IIDKs", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_IIDKsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetMELREMEX_IIDKsResponse> GetMELREMEX_IIDKsAsync(GetMELREMEX_IIDKsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_Recognition", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_RecognitionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetMELREMEX_RecognitionResponse GetMELREMEX_Recognition(GetMELREMEX_RecognitionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_Recognition", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMELREMEX_RecognitionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetMELREMEX_RecognitionResponse> GetMELREMEX_RecognitionAsync(GetMELREMEX_RecognitionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMapById", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMapByIdResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetMapByIdResponse GetMapById(GetMapByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMapById", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMapByIdResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetMapByIdResponse> GetMapByIdAsync(GetMapByIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMapImage", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMapImageResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetMapImageResponse GetMapImage(GetMapImageRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMapImage", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMapImageResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetMapImageResponse> GetMapImageAsync(GetMapImageRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMifareProfiles", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMifareProfilesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetMifareProfilesResponse GetMifareProfiles(GetMifareProfilesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMifareProfiles", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMifareProfilesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetMifareProfilesResponse> GetMifareProfilesAsync(GetMifareProfilesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMifareProfilesFullInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMifareProfilesFullInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetMifareProfilesFullInfoResponse GetMifareProfilesFullInfo(GetMifareProfilesFullInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetMifareProfilesFullInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetMifareProfilesFullInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetMifareProfilesFullInfoResponse> GetMifareProfilesFullInfoAsync(GetMifareProfilesFullInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetNetServers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetNetServersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetNetServersResponse GetNetServers(GetNetServersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetNetServers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetNetServersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetNetServersResponse> GetNetServersAsync(GetNetServersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetNetworkChanges", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetNetworkChangesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetNetworkChangesResponse GetNetworkChanges(GetNetworkChangesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetNetworkChanges", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetNetworkChangesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetNetworkChangesResponse> GetNetworkChangesAsync(GetNetworkChangesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetNotification", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetNotificationResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetNotificationResponse GetNotification(GetNotificationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetNotification", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetNotificationResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetNotificationResponse> GetNotificationAsync(GetNotificationRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetNotify", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetNotifyResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetNotifyResponse GetNotify(GetNotifyRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetNotify", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetNotifyResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetNotifyResponse> GetNotifyAsync(GetNotifyRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetOperator", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetOperatorResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetOperatorResponse GetOperator(GetOperatorRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetOperator", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetOperatorResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetOperatorResponse> GetOperatorAsync(GetOperatorRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationAssignmentsForEmployee", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationAssignmentsForEmployeeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetOrganizationAssignmentsForEmployeeResponse GetOrganizationAssignmentsForEmployee(GetOrganizationAssignmentsForEmployeeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationAssignmentsForEmployee", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationAssignmentsForEmployeeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetOrganizationAssignmentsForEmployeeResponse> GetOrganizationAssignmentsForEmployeeAsync(GetOrganizationAssignmentsForEmployeeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResponse GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployees(GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResponse> GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesAsync(GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationAssignmentsForVehicle", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationAssignmentsForVehicleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetOrganizationAssignmentsForVehicleResponse GetOrganizationAssignmentsForVehicle(GetOrganizationAssignmentsForVehicleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationAssignmentsForVehicle", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationAssignmentsForVehicleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetOrganizationAssignmentsForVehicleResponse> GetOrganizationAssignmentsForVehicleAsync(GetOrganizationAssignmentsForVehicleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationForEmployee", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationForEmployeeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetOrganizationForEmployeeResponse GetOrganizationForEmployee(GetOrganizationForEmployeeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationForEmployee", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationForEmployeeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetOrganizationForEmployeeResponse> GetOrganizationForEmployeeAsync(GetOrganizationForEmployeeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationForVehicle", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationForVehicleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetOrganizationForVehicleResponse GetOrganizationForVehicle(GetOrganizationForVehicleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationForVehicle", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetOrganizationForVehicleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetOrganizationForVehicleResponse> GetOrganizationForVehicleAsync(GetOrganizationForVehicleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetPageFilteredEmployeesByGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetPageFilteredEmployeesByGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetPageFilteredEmployeesByGroupResponse GetPageFilteredEmployeesByGroup(GetPageFilteredEmployeesByGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetPageFilteredEmployeesByGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetPageFilteredEmployeesByGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetPageFilteredEmployeesByGroupResponse> GetPageFilteredEmployeesByGroupAsync(GetPageFilteredEmployeesByGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetPhoneNumbers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetPhoneNumbersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetPhoneNumbersResponse GetPhoneNumbers(GetPhoneNumbersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetPhoneNumbers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetPhoneNumbersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetPhoneNumbersResponse> GetPhoneNumbersAsync(GetPhoneNumbersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetPhoneNumbersIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetPhoneNumbersIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetPhoneNumbersIncludeRemovedEmployeesResponse GetPhoneNumbersIncludeRemovedEmployees(GetPhoneNumbersIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetPhoneNumbersIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetPhoneNumbersIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetPhoneNumbersIncludeRemovedEmployeesResponse> GetPhoneNumbersIncludeRemovedEmployeesAsync(GetPhoneNumbersIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetPhoto", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetPhotoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetPhotoResponse GetPhoto(GetPhotoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetPhoto", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetPhotoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetPhotoResponse> GetPhotoAsync(GetPhotoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetPhotoOrders", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetPhotoOrdersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetPhotoOrdersResponse GetPhotoOrders(GetPhotoOrdersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetPhotoOrders", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetPhotoOrdersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetPhotoOrdersResponse> GetPhotoOrdersAsync(GetPhotoOrdersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetPhotoidentificationPersonalData", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetPhotoidentificationPersonalDataResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetPhotoidentificationPersonalDataResponse GetPhotoidentificationPersonalData(GetPhotoidentificationPersonalDataRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetPhotoidentificationPersonalData", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetPhotoidentificationPersonalDataResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetPhotoidentificationPersonalDataResponse> GetPhotoidentificationPersonalDataAsync(GetPhotoidentificationPersonalDataRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetPositionCodes", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetPositionCodesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetPositionCodesResponse GetPositionCodes(GetPositionCodesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetPositionCodes", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetPositionCodesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetPositionCodesResponse> GetPositionCodesAsync(GetPositionCodesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionEventsFromDevices", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionEventsFromDevicesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetReactionEventsFromDevicesResponse GetReactionEventsFromDevices(GetReactionEventsFromDevicesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionEventsFromDevices", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionEventsFromDevicesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetReactionEventsFromDevicesResponse> GetReactionEventsFromDevicesAsync(GetReactionEventsFromDevicesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionExecuteProgramAction", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionExecuteProgramActionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetReactionExecuteProgramActionResponse GetReactionExecuteProgramAction(GetReactionExecuteProgramActionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionExecuteProgramAction", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionExecuteProgramActionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetReactionExecuteProgramActionResponse> GetReactionExecuteProgramActionAsync(GetReactionExecuteProgramActionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionFullInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionFullInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetReactionFullInfoResponse GetReactionFullInfo(GetReactionFullInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionFullInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionFullInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetReactionFullInfoResponse> GetReactionFullInfoAsync(GetReactionFullInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionRecordVideoAction", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionRecordVideoActionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetReactionRecordVideoActionResponse GetReactionRecordVideoAction(GetReactionRecordVideoActionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionRecordVideoAction", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionRecordVideoActionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetReactionRecordVideoActionResponse> GetReactionRecordVideoActionAsync(GetReactionRecordVideoActionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionSendEmailAction", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionSendEmailActionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetReactionSendEmailActionResponse GetReactionSendEmailAction(GetReactionSendEmailActionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionSendEmailAction", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionSendEmailActionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetReactionSendEmailActionResponse> GetReactionSendEmailActionAsync(GetReactionSendEmailActionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionSendSMSAction", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionSendSMSActionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetReactionSendSMSActionResponse GetReactionSendSMSAction(GetReactionSendSMSActionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionSendSMSAction", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionSendSMSActionResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetReactionSendSMSActionResponse> GetReactionSendSMSActionAsync(GetReactionSendSMSActionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReactions", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetReactionsResponse GetReactions(GetReactionsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReactions", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReactionsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetReactionsResponse> GetReactionsAsync(GetReactionsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetRemoteTerminalInfoByWorkplaceModuleId", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetRemoteTerminalInfoByWorkplaceModuleIdResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetRemoteTerminalInfoByWorkplaceModuleIdResponse GetRemoteTerminalInfoByWorkplaceModuleId(GetRemoteTerminalInfoByWorkplaceModuleIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetRemoteTerminalInfoByWorkplaceModuleId", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetRemoteTerminalInfoByWorkplaceModuleIdResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetRemoteTerminalInfoByWorkplaceModuleIdResponse> GetRemoteTerminalInfoByWorkplaceModuleIdAsync(GetRemoteTerminalInfoByWorkplaceModuleIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReports", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReportsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetReportsResponse GetReports(GetReportsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetReports", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetReportsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetReportsResponse> GetReportsAsync(GetReportsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetRootServerDrivers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetRootServerDriversResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetRootServerDriversResponse GetRootServerDrivers(GetRootServerDriversRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetRootServerDrivers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetRootServerDriversResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetRootServerDriversResponse> GetRootServerDriversAsync(GetRootServerDriversRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetScreenCellCameraContent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetScreenCellCameraContentResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetScreenCellCameraContentResponse GetScreenCellCameraContent(GetScreenCellCameraContentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetScreenCellCameraContent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetScreenCellCameraContentResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetScreenCellCameraContentResponse> GetScreenCellCameraContentAsync(GetScreenCellCameraContentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetScreenCellPhotoIdentificationContent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetScreenCellPhotoIdentificationContentResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetScreenCellPhotoIdentificationContentResponse GetScreenCellPhotoIdentificationContent(GetScreenCellPhotoIdentificationContentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetScreenCellPhotoIdentificationContent", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetScreenCellPhotoIdentificationContentResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetScreenCellPhotoIdentificationContentResponse> GetScreenCellPhotoIdentificationContentAsync(GetScreenCellPhotoIdentificationContentRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetScreenLayoutForWorkplaceModule", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetScreenLayoutForWorkplaceModuleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetScreenLayoutForWorkplaceModuleResponse GetScreenLayoutForWorkplaceModule(GetScreenLayoutForWorkplaceModuleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetScreenLayoutForWorkplaceModule", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetScreenLayoutForWorkplaceModuleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetScreenLayoutForWorkplaceModuleResponse> GetScreenLayoutForWorkplaceModuleAsync(GetScreenLayoutForWorkplaceModuleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetServer", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetServerResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetServerResponse GetServer(GetServerRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetServer", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetServerResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetServerResponse> GetServerAsync(GetServerRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetServerDriversFullInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetServerDriversFullInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetServerDriversFullInfoResponse GetServerDriversFullInfo(GetServerDriversFullInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetServerDriversFullInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetServerDriversFullInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetServerDriversFullInfoResponse> GetServerDriversFullInfoAsync(GetServerDriversFullInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetSubdivisionsForEmployee", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetSubdivisionsForEmployeeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetSubdivisionsForEmployeeResponse GetSubdivisionsForEmployee(GetSubdivisionsForEmployeeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetSubdivisionsForEmployee", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetSubdivisionsForEmployeeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetSubdivisionsForEmployeeResponse> GetSubdivisionsForEmployeeAsync(GetSubdivisionsForEmployeeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetSubdivisionsForVehicle", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetSubdivisionsForVehicleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetSubdivisionsForVehicleResponse GetSubdivisionsForVehicle(GetSubdivisionsForVehicleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetSubdivisionsForVehicle", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetSubdivisionsForVehicleResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetSubdivisionsForVehicleResponse> GetSubdivisionsForVehicleAsync(GetSubdivisionsForVehicleRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetSwitchedOffLogDriversOfWorkplace", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetSwitchedOffLogDriversOfWorkplaceResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetSwitchedOffLogDriversOfWorkplaceResponse GetSwitchedOffLogDriversOfWorkplace(GetSwitchedOffLogDriversOfWorkplaceRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetSwitchedOffLogDriversOfWorkplace", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetSwitchedOffLogDriversOfWorkplaceResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetSwitchedOffLogDriversOfWorkplaceResponse> GetSwitchedOffLogDriversOfWorkplaceAsync(GetSwitchedOffLogDriversOfWorkplaceRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetSwitchedOffLogMessageSubtypesOfWorkplace", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetSwitchedOffLogMessageSubtypesOfWorkplaceResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetSwitchedOffLogMessageSubtypesOfWorkplaceResponse GetSwitchedOffLogMessageSubtypesOfWorkplace(GetSwitchedOffLogMessageSubtypesOfWorkplaceRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetSwitchedOffLogMessageSubtypesOfWorkplace", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetSwitchedOffLogMessageSubtypesOfWorkplaceResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetSwitchedOffLogMessageSubtypesOfWorkplaceResponse> GetSwitchedOffLogMessageSubtypesOfWorkplaceAsync(GetSwitchedOffLogMessageSubtypesOfWorkplaceRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetTags", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetTagsResponse GetTags(GetTagsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetTags", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetTagsResponse> GetTagsAsync(GetTagsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByAccessLevelID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByAccessLevelIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetTagsByAccessLevelIDResponse GetTagsByAccessLevelID(GetTagsByAccessLevelIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByAccessLevelID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByAccessLevelIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetTagsByAccessLevelIDResponse> GetTagsByAccessLevelIDAsync(GetTagsByAccessLevelIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByBoxAccessLevelID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByBoxAccessLevelIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetTagsByBoxAccessLevelIDResponse GetTagsByBoxAccessLevelID(GetTagsByBoxAccessLevelIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByBoxAccessLevelID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByBoxAccessLevelIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetTagsByBoxAccessLevelIDResponse> GetTagsByBoxAccessLevelIDAsync(GetTagsByBoxAccessLevelIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByEmployeeGroupID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByEmployeeGroupIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetTagsByEmployeeGroupIDResponse GetTagsByEmployeeGroupID(GetTagsByEmployeeGroupIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByEmployeeGroupID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByEmployeeGroupIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetTagsByEmployeeGroupIDResponse> GetTagsByEmployeeGroupIDAsync(GetTagsByEmployeeGroupIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByMifareProfileID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByMifareProfileIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetTagsByMifareProfileIDResponse GetTagsByMifareProfileID(GetTagsByMifareProfileIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByMifareProfileID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByMifareProfileIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetTagsByMifareProfileIDResponse> GetTagsByMifareProfileIDAsync(GetTagsByMifareProfileIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByReportID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByReportIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetTagsByReportIDResponse GetTagsByReportID(GetTagsByReportIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByReportID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByReportIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetTagsByReportIDResponse> GetTagsByReportIDAsync(GetTagsByReportIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByResourceID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByResourceIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetTagsByResourceIDResponse GetTagsByResourceID(GetTagsByResourceIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByResourceID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetTagsByResourceIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetTagsByResourceIDResponse> GetTagsByResourceIDAsync(GetTagsByResourceIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUidsKeys", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUidsKeysResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetUidsKeysResponse GetUidsKeys(GetUidsKeysRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUidsKeys", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUidsKeysResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetUidsKeysResponse> GetUidsKeysAsync(GetUidsKeysRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUnResolvedPhotoBankDetails", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUnResolvedPhotoBankDetailsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetUnResolvedPhotoBankDetailsResponse GetUnResolvedPhotoBankDetails(GetUnResolvedPhotoBankDetailsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUnResolvedPhotoBankDetails", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUnResolvedPhotoBankDetailsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetUnResolvedPhotoBankDetailsResponse> GetUnResolvedPhotoBankDetailsAsync(GetUnResolvedPhotoBankDetailsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUser", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUserResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetUserResponse GetUser(GetUserRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUser", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUserResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetUserResponse> GetUserAsync(GetUserRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUserGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUserGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetUserGroupResponse GetUserGroup(GetUserGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUserGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUserGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetUserGroupResponse> GetUserGroupAsync(GetUserGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUserGroups", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUserGroupsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetUserGroupsResponse GetUserGroups(GetUserGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUserGroups", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUserGroupsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetUserGroupsResponse> GetUserGroupsAsync(GetUserGroupsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUserGroupsByUserID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUserGroupsByUserIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetUserGroupsByUserIDResponse GetUserGroupsByUserID(GetUserGroupsByUserIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUserGroupsByUserID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUserGroupsByUserIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetUserGroupsByUserIDResponse> GetUserGroupsByUserIDAsync(GetUserGroupsByUserIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUserPasses", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUserPassesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetUserPassesResponse GetUserPasses(GetUserPassesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUserPasses", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUserPassesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetUserPassesResponse> GetUserPassesAsync(GetUserPassesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUsers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUsersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetUsersResponse GetUsers(GetUsersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUsers", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUsersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetUsersResponse> GetUsersAsync(GetUsersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUsersByUserGroupID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUsersByUserGroupIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetUsersByUserGroupIDResponse GetUsersByUserGroupID(GetUsersByUserGroupIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetUsersByUserGroupID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetUsersByUserGroupIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetUsersByUserGroupIDResponse> GetUsersByUserGroupIDAsync(GetUsersByUserGroupIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetVariable", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetVariableResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetVariableResponse GetVariable(GetVariableRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetVariable", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetVariableResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetVariableResponse> GetVariableAsync(GetVariableRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetVehicleTypesOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetVehicleTypesOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetVehicleTypesOfReportParametersResponse GetVehicleTypesOfReportParameters(GetVehicleTypesOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetVehicleTypesOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetVehicleTypesOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetVehicleTypesOfReportParametersResponse> GetVehicleTypesOfReportParametersAsync(GetVehicleTypesOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetViolatorAcsEmployeeGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetViolatorAcsEmployeeGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetViolatorAcsEmployeeGroupResponse GetViolatorAcsEmployeeGroup(GetViolatorAcsEmployeeGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetViolatorAcsEmployeeGroup", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetViolatorAcsEmployeeGroupResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetViolatorAcsEmployeeGroupResponse> GetViolatorAcsEmployeeGroupAsync(GetViolatorAcsEmployeeGroupRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetVisitorsScoreboardSettingsByWorkplaceModuleId", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse GetVisitorsScoreboardSettingsByWorkplaceModuleId(GetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetVisitorsScoreboardSettingsByWorkplaceModuleId", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse> GetVisitorsScoreboardSettingsByWorkplaceModuleIdAsync(GetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesByEmployeeGroupID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesByEmployeeGroupIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetWorkSchedulesByEmployeeGroupIDResponse GetWorkSchedulesByEmployeeGroupID(GetWorkSchedulesByEmployeeGroupIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesByEmployeeGroupID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesByEmployeeGroupIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetWorkSchedulesByEmployeeGroupIDResponse> GetWorkSchedulesByEmployeeGroupIDAsync(GetWorkSchedulesByEmployeeGroupIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesByEmployeeID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesByEmployeeIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetWorkSchedulesByEmployeeIDResponse GetWorkSchedulesByEmployeeID(GetWorkSchedulesByEmployeeIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesByEmployeeID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesByEmployeeIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetWorkSchedulesByEmployeeIDResponse> GetWorkSchedulesByEmployeeIDAsync(GetWorkSchedulesByEmployeeIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesByEmployeeIDIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResponse GetWorkSchedulesByEmployeeIDIncludeRemovedEmployees(GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesByEmployeeIDIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResponse> GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesAsync(GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesSlimInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesSlimInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetWorkSchedulesSlimInfoResponse GetWorkSchedulesSlimInfo(GetWorkSchedulesSlimInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesSlimInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkSchedulesSlimInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetWorkSchedulesSlimInfoResponse> GetWorkSchedulesSlimInfoAsync(GetWorkSchedulesSlimInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkTimeTable", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkTimeTableResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetWorkTimeTableResponse GetWorkTimeTable(GetWorkTimeTableRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkTimeTable", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkTimeTableResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetWorkTimeTableResponse> GetWorkTimeTableAsync(GetWorkTimeTableRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZoneVisitorsCount", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZoneVisitorsCountResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetWorkZoneVisitorsCountResponse GetWorkZoneVisitorsCount(GetWorkZoneVisitorsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZoneVisitorsCount", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZoneVisitorsCountResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetWorkZoneVisitorsCountResponse> GetWorkZoneVisitorsCountAsync(GetWorkZoneVisitorsCountRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesAccessPoints", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesAccessPointsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetWorkZonesAccessPointsResponse GetWorkZonesAccessPoints(GetWorkZonesAccessPointsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesAccessPoints", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesAccessPointsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetWorkZonesAccessPointsResponse> GetWorkZonesAccessPointsAsync(GetWorkZonesAccessPointsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByDriverID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByDriverIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetWorkZonesByDriverIDResponse GetWorkZonesByDriverID(GetWorkZonesByDriverIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByDriverID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByDriverIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetWorkZonesByDriverIDResponse> GetWorkZonesByDriverIDAsync(GetWorkZonesByDriverIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByEmployeeGroupID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByEmployeeGroupIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetWorkZonesByEmployeeGroupIDResponse GetWorkZonesByEmployeeGroupID(GetWorkZonesByEmployeeGroupIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByEmployeeGroupID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByEmployeeGroupIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetWorkZonesByEmployeeGroupIDResponse> GetWorkZonesByEmployeeGroupIDAsync(GetWorkZonesByEmployeeGroupIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByEmployeeID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByEmployeeIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetWorkZonesByEmployeeIDResponse GetWorkZonesByEmployeeID(GetWorkZonesByEmployeeIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByEmployeeID", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByEmployeeIDResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetWorkZonesByEmployeeIDResponse> GetWorkZonesByEmployeeIDAsync(GetWorkZonesByEmployeeIDRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByEmployeeIDIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResponse GetWorkZonesByEmployeeIDIncludeRemovedEmployees(GetWorkZonesByEmployeeIDIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByEmployeeIDIncludeRemovedEmployees", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResponse> GetWorkZonesByEmployeeIDIncludeRemovedEmployeesAsync(GetWorkZonesByEmployeeIDIncludeRemovedEmployeesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetWorkZonesOfReportParametersResponse GetWorkZonesOfReportParameters(GetWorkZonesOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesOfReportParameters", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesOfReportParametersResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetWorkZonesOfReportParametersResponse> GetWorkZonesOfReportParametersAsync(GetWorkZonesOfReportParametersRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesSlimInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesSlimInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetWorkZonesSlimInfoResponse GetWorkZonesSlimInfo(GetWorkZonesSlimInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesSlimInfo", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkZonesSlimInfoResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetWorkZonesSlimInfoResponse> GetWorkZonesSlimInfoAsync(GetWorkZonesSlimInfoRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkplaces", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkplacesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetWorkplacesResponse GetWorkplaces(GetWorkplacesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkplaces", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/GetWorkplacesResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetWorkplacesResponse> GetWorkplacesAsync(GetWorkplacesRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/Get_MELREMEX_DriverEventsPlayback", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/Get_MELREMEX_DriverEventsPlaybackResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        Get_MELREMEX_DriverEventsPlaybackResponse Get_MELREMEX_DriverEventsPlayback(Get_MELREMEX_DriverEventsPlaybackRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/Get_MELREMEX_DriverEventsPlayback", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/Get_MELREMEX_DriverEventsPlaybackResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<Get_MELREMEX_DriverEventsPlaybackResponse> Get_MELREMEX_DriverEventsPlaybackAsync(Get_MELREMEX_DriverEventsPlaybackRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/IsSessionExists", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/IsSessionExistsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        bool IsSessionExists(string guid);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/IsSessionExists", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/IsSessionExistsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<bool> IsSessionExistsAsync(string guid);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/LoadUserPass", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/LoadUserPassResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        LoadUserPassResponse LoadUserPass(LoadUserPassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/LoadUserPass", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/LoadUserPassResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<LoadUserPassResponse> LoadUserPassAsync(LoadUserPassRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/Process", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/ProcessResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ProcessResponse Process(ProcessRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/Process", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/ProcessResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<ProcessResponse> ProcessAsync(ProcessRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/PutNotify", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/PutNotifyResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        PutNotifyResponse PutNotify(PutNotifyRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/PutNotify", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/PutNotifyResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<PutNotifyResponse> PutNotifyAsync(PutNotifyRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/RemoveNotify", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/RemoveNotifyResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void RemoveNotify(string id);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/RemoveNotify", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/RemoveNotifyResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task RemoveNotifyAsync(string id);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/ResolvePhotoBankEntity", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/ResolvePhotoBankEntityResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void ResolvePhotoBankEntity(long idPhotoBankEntity);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/ResolvePhotoBankEntity", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/ResolvePhotoBankEntityResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task ResolvePhotoBankEntityAsync(long idPhotoBankEntity);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/SearchEmployee", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/SearchEmployeeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        SearchEmployeeResponse SearchEmployee(SearchEmployeeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/SearchEmployee", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/SearchEmployeeResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<SearchEmployeeResponse> SearchEmployeeAsync(SearchEmployeeRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/SearchFirebirdIncidents", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/SearchFirebirdIncidentsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        SearchFirebirdIncidentsResponse SearchFirebirdIncidents(SearchFirebirdIncidentsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/SearchFirebirdIncidents", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/SearchFirebirdIncidentsResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<SearchFirebirdIncidentsResponse> SearchFirebirdIncidentsAsync(SearchFirebirdIncidentsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/SendEmail", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/SendEmailResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        SendEmailResponse SendEmail(SendEmailRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/SendEmail", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/SendEmailResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<SendEmailResponse> SendEmailAsync(SendEmailRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/SetVisitorsScoreboardSettingsByWorkplaceModuleId", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/SetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        SetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse SetVisitorsScoreboardSettingsByWorkplaceModuleId(SetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.rusguardsecurity.ru/ILNetworkService/SetVisitorsScoreboardSettingsByWorkplaceModuleId", ReplyAction="http://www.rusguardsecurity.ru/ILNetworkService/SetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<SetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse> SetVisitorsScoreboardSettingsByWorkplaceModuleIdAsync(SetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest request);

    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="FindEmployees", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class FindEmployeesRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public SearchCondition searchCondition;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="FindGroups", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class FindGroupsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string name;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public GroupTypeSearch typeSearch;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="FindNotify", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class FindNotifyRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string command;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="FindReports", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class FindReportsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string reportIdentity;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="FindVehicle", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class FindVehicleRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string name;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public VehicleTypeSearch typeSearch;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="FindViolationByEmployee", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class FindViolationByEmployeeRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public ViolatorFilter violatorFilter;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GeEmployeesViewMetadata", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GeEmployeesViewMetadataRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GeEmployeesView", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GeEmployeesViewRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] ids;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsAccessPointDrivers", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsAccessPointDriversRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsBoxAccessElements", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsBoxAccessElementsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string boxAccessLevelId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsBoxAccessLevelsSlimInfo", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsBoxAccessLevelsSlimInfoRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsCustomDay", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsCustomDayRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsCustomDays", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsCustomDaysRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsDaySchedules", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsDaySchedulesRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeForRemoteTerminal", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeeForRemoteTerminalRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public long keyNumber;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string remoteTerminalModuleId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public bool withPhoto;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeGroupsForReactionAction", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeeGroupsForReactionActionRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string reactionActiond;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeGroupsForReactionEvent", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeeGroupsForReactionEventRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string reactionEventId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeIDsByTableNumbers", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeeIDsByTableNumbersRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public int[] tableNumbers;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeePhotoByType", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeePhotoByTypeRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string employeeId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public int photoNumber;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public EmployeeImageType imageType;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeePhotoInfos", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeePhotoInfosRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public bool includeRemovedEmployees;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeePhoto", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeePhotoRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string employeeId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public int photoNumber;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployee", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeeRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeesByGroup", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeesByGroupRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string groupId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public bool isShowRemoved;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeesByGroups", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeesByGroupsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] groupIds;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public bool isShowRemoved;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeesByTableNumbers", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeesByTableNumbersRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public int[] tableNumbers;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeesDocuments", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeesDocumentsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeesGuidsByGroups", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeesGuidsByGroupsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] groupIds;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public bool isShowRemoved;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployees", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeesRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public int pageNumber;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public int pageSize;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public EmployeeSortedColumn sortedColumn;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=3)]
        public SortOrder sortOrder;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=4)]
        public bool isShowRemoved;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=5)]
        public string[] securityGroupIds;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=6)]
        public bool isCountingEmployeesEveryTime;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=7)]
        public string filter;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsKeysForEmployee", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsKeysForEmployeeRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string employeeId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsKeysForEmployeeWithLostIncludeRemovedEmployees", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string employeeId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public bool withLost;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public bool includeRemovedEmployees;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsKeysForEmployeeWithLost", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsKeysForEmployeeWithLostRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string employeeId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public bool withLost;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsVehicle", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsVehicleRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public bool includeRemoved;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsVehiclesByGroup", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsVehiclesByGroupRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] groupIds;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public bool isShowRemoved;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsVehiclesGuidsByGroups", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsVehiclesGuidsByGroupsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] groupIds;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public bool isShowRemoved;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsWeekFullSchedules", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsWeekFullSchedulesRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsWorkDayWithTransfer", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsWorkDayWithTransferRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsWorkDaysWithTransfer", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsWorkDaysWithTransferRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAdditionalFieldsForOwners", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAdditionalFieldsForOwnersRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public OwnerFieldType ownerType;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string[] ownerIds;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public SavedFieldContext savedFieldContext;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAdditionalFields", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAdditionalFieldsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public OwnerFieldType ownerType;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string ownerId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public SavedFieldContext savedFieldContext;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAdditionalFieldsValueForOwners", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAdditionalFieldsValueForOwnersRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public OwnerFieldType ownerType;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string[] ownerIds;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAdditionalFieldsValue", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAdditionalFieldsValueRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public OwnerFieldType ownerType;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string ownerId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAllBranch", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAllBranchRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public int pageNumber;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public int pageSize;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public BranchSortedColumn sortedColumn;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=3)]
        public SortOrder sortOrder;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAllNets", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAllNetsRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAssignedAcsKeyByKeyNumber", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAssignedAcsKeyByKeyNumberRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public long keyNumber;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetBranchOfReportParameters", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetBranchOfReportParametersRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string reportId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetBranch", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetBranchRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string _id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCardType", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetCardTypeRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetChildrenNets", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetChildrenNetsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDayTypesSlimInfo", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetDayTypesSlimInfoRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDictionaryElement", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetDictionaryElementRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public DictionaryType type;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDictionaryElements", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetDictionaryElementsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public int pageNumber;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public int pageSize;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public DictionaryElementSortedColumn sortedColumn;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=3)]
        public SortOrder sortOrder;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=4)]
        public DictionaryType type;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=5)]
        public bool isIgnoreIncientRigths;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDriver", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetDriverRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string driverID;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDriversByType", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetDriversByTypeRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string serverId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string driverType;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public LProperty property;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDriversOfReactionEvent", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetDriversOfReactionEventRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string eventId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDriversOfReportParameters", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetDriversOfReportParametersRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string reportId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmailAddressesIncludeRemovedEmployees", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmailAddressesIncludeRemovedEmployeesRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public EmailAddressOwner owner;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string ownerId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public bool includeRemovedEmployees;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmailAddresses", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmailAddressesRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public EmailAddressOwner owner;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string ownerId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmailDistributionAddresses", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmailDistributionAddressesRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeFaceById", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeFaceByIdRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string faceId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeFacesFull", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeFacesFullRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string employeeId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeFacesIncludeRemovedEmployees", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeFacesIncludeRemovedEmployeesRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string employeeId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public bool includeRemovedEmployees;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeFaces", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeFacesRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string employeeId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeGroupsOfReactionAction", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeGroupsOfReactionActionRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string actionId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeGroupsOfReactionEvent", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeGroupsOfReactionEventRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string eventId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeGroupsOfReportParameters", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeGroupsOfReportParametersRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string reportId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public bool isShowRemoved;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeePostionsForAlcoGroup", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeePostionsForAlcoGroupRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string groupID;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeSchedulesIncludeRemovedEmployees", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeSchedulesIncludeRemovedEmployeesRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string employeeId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public bool includeRemovedEmployees;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeSchedules", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeSchedulesRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string employeeId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeTimeTable", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeTimeTableRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string employeeId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public System.DateTime filterDateTime;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeesByAccessLevel", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeesByAccessLevelRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string accessLevelId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeesOfReactionEvent", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeesOfReactionEventRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string eventId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeesOfReportParameters", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeesOfReportParametersRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string reportId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public bool isShowRemoved;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEventsByDeviceIDs", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEventsByDeviceIDsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public long fromMessageId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public DateTime fromDateTime;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public DateTime toDateTime;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=3)]
        public LogMsgType[] msgTypes;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=4)]
        public LogMsgSubType[] msgSubTypes;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=5)]
        public string[] deviceIDs;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=6)]
        public string[] subjectIDs;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=7)]
        public LogSubjectType subjectType;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=8)]
        public int pageNumber;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=9)]
        public int pageSize;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=10)]
        public LogMessageSortedColumn sortedColumn;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=11)]
        public SortOrder sortOrder;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEvents", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEventsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public long fromMessageId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public DateTime fromDateTime;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public DateTime toDateTime;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=3)]
        public LogMsgType[] msgTypes;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=4)]
        public LogMsgSubType[] msgSubTypes;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=5)]
        public string[] subjectIDs;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=6)]
        public LogSubjectType subjectType;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=7)]
        public int pageNumber;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=8)]
        public int pageSize;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=9)]
        public LogMessageSortedColumn sortedColumn;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=10)]
        public SortOrder sortOrder;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetFields", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetFieldsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public OwnerFieldType ownerType;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetFilterTagsByResourceID", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetFilterTagsByResourceIDRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string resourceID;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetFilterTagsForResources", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetFilterTagsForResourcesRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIncident", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetIncidentRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIncidentTemplates", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetIncidentTemplatesRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIncidentTypeOfReportParameters", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetIncidentTypeOfReportParametersRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string reportId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIncidents", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetIncidentsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public int pageNumber;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public int pageSize;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public IncidentSortedColumn sortedColumn;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=3)]
        public SortOrder sortOrder;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=4)]
        public IncidentsFilter filter;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIvideonCameraDrivers", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetIvideonCameraDriversRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetKeyByUid", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetKeyByUidRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string uid;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLastEvent", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetLastEventRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LogMsgType[] msgTypes;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public LogMsgSubType[] msgSubTypes;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public string[] subjectIDs;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=3)]
        public LogSubjectType subjectType;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLicense", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetLicenseRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string moduleID;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string elementID;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetListAcsEmployeesByGroup", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetListAcsEmployeesByGroupRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] groupIds;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public int pageNumber;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public int pageSize;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=3)]
        public EmployeeSortedColumn sortedColumn;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=4)]
        public SortOrder sortOrder;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=5)]
        public bool isCountingEmployeesEveryTime;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=6)]
        public string foundEmployeeId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=7)]
        public bool isShowRemoved;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLocalNet", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetLocalNetRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLogMessageSubtypesOfReactionEvent", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetLogMessageSubtypesOfReactionEventRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLogMessageSubtypesOfReportParameters", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetLogMessageSubtypesOfReportParametersRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLogMessageSubtypes", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetLogMessageSubtypesRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLogMessageTypes", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetLogMessageTypesRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetMifareProfilesFullInfo", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetMifareProfilesFullInfoRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetMifareProfiles", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetMifareProfilesRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public ProfileTypeFilter filter;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetNetServers", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetNetServersRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetNetworkChanges", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetNetworkChangesRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string connectionId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetNotification", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetNotificationRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string connectionId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetNotify", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetNotifyRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOrganizationAssignmentsForEmployee", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetOrganizationAssignmentsForEmployeeRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string vehicleId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOrganizationForEmployee", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetOrganizationForEmployeeRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string employeeId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPageFilteredEmployeesByGroup", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetPageFilteredEmployeesByGroupRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] groupIds;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public int pageNumber;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public int pageSize;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=3)]
        public EmployeeSortedColumn sortedColumn;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=4)]
        public SortOrder sortOrder;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=5)]
        public EmployeesFilter filter;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=6)]
        public bool isCountingEmployeesEveryTime;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=7)]
        public bool isShowRemoved;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPhoneNumbersIncludeRemovedEmployees", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetPhoneNumbersIncludeRemovedEmployeesRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public PhoneNumberOwner owner;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string ownerId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public bool includeRemovedEmployees;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPhoneNumbers", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetPhoneNumbersRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public PhoneNumberOwner owner;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string ownerId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPhotoOrders", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetPhotoOrdersRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public OwnerFieldType ownerType;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPhoto", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetPhotoRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public long idPhotoBankEntity;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPhotoidentificationPersonalData", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetPhotoidentificationPersonalDataRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string cellId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReactionEventsFromDevices", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetReactionEventsFromDevicesRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReactionExecuteProgramAction", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetReactionExecuteProgramActionRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReactionRecordVideoAction", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetReactionRecordVideoActionRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReactionSendEmailAction", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetReactionSendEmailActionRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReactionSendSMSAction", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetReactionSendSMSActionRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReactions", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetReactionsRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRemoteTerminalInfoByWorkplaceModuleId", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetRemoteTerminalInfoByWorkplaceModuleIdRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string moduleId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReports", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetReportsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string reportIdentity;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRootServerDrivers", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetRootServerDriversRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string serverId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetScreenCellCameraContent", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetScreenCellCameraContentRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string cellId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetScreenCellPhotoIdentificationContent", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetScreenCellPhotoIdentificationContentRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string cellId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetScreenLayoutForWorkplaceModule", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetScreenLayoutForWorkplaceModuleRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string moduleId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetServerDriversFullInfo", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetServerDriversFullInfoRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string serverID;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string workplaceModuleId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetServer", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetServerRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetSubdivisionsForEmployee", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetSubdivisionsForEmployeeRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string employeeId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string organizationId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetSwitchedOffLogDriversOfWorkplace", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetSwitchedOffLogDriversOfWorkplaceRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetSwitchedOffLogMessageSubtypesOfWorkplace", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetSwitchedOffLogMessageSubtypesOfWorkplaceRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTagsByAccessLevelID", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetTagsByAccessLevelIDRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string accessLevelID;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTagsByBoxAccessLevelID", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetTagsByBoxAccessLevelIDRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string accessLevelID;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTagsByEmployeeGroupID", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetTagsByEmployeeGroupIDRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string employeeGroupID;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public bool isShowRemoved;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTagsByMifareProfileID", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetTagsByMifareProfileIDRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string mifareID;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTagsByReportID", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetTagsByReportIDRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string reportID;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTagsByResourceID", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetTagsByResourceIDRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string resourceID;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUidsKeys", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetUidsKeysRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUnResolvedPhotoBankDetails", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetUnResolvedPhotoBankDetailsRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUserPasses", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetUserPassesRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVariable", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetVariableRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string name;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVehicleTypesOfReportParameters", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetVehicleTypesOfReportParametersRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string reportId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVisitorsScoreboardSettingsByWorkplaceModuleId", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string moduleId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetWorkSchedulesSlimInfo", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetWorkSchedulesSlimInfoRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetWorkTimeTable", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetWorkTimeTableRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string workScheduleId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public System.DateTime filterDateTime;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetWorkZoneVisitorsCount", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetWorkZoneVisitorsCountRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string workZoneID;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetWorkZonesAccessPoints", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetWorkZonesAccessPointsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string workZoneId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetWorkZonesOfReportParameters", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetWorkZonesOfReportParametersRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string reportId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetWorkZonesSlimInfo", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetWorkZonesSlimInfoRequest {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="Process", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class ProcessRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public Operation operation;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string connectionId;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="PutNotify", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class PutNotifyRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public NotificationState command;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string id;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SearchEmployee", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class SearchEmployeeRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] groupIds;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string employeeId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public EmployeeSortedColumn sortedColumn;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=3)]
        public SortOrder sortOrder;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=4)]
        public EmployeesFilter filter;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=5)]
        public bool isShowRemoved;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SearchFirebirdIncidents", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class SearchFirebirdIncidentsRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public ViolatorFilter filter;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SendEmail", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class SendEmailRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string emailDistributionAddressId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public string subject;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public string message;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=3)]
        public string toEmailAddress;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SetVisitorsScoreboardSettingsByWorkplaceModuleId", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class SetVisitorsScoreboardSettingsByWorkplaceModuleIdRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string moduleId;
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public VisitorsScoreboardWorkplaceModuleSaveData saveData;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="FindEmployeesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class FindEmployeesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployee[] FindEmployeesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="FindGroupsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class FindGroupsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] FindGroupsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="FindNotifyResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class FindNotifyResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] FindNotifyResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="FindReportsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class FindReportsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public ReportSlimInfo[] FindReportsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="FindVehicleResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class FindVehicleResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsVehicleSearched[] FindVehicleResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="FindViolationByEmployeeResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class FindViolationByEmployeeResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public Violation[] FindViolationByEmployeeResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GeEmployeesViewMetadataResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GeEmployeesViewMetadataResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public EmployeeViewFieldMetadata[] GeEmployeesViewMetadataResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GeEmployeesViewResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GeEmployeesViewResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public System.Data.DataSet GeEmployeesViewResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsBoxAccessElementsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsBoxAccessElementsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsBoxAccessLevelElementSlimInfo[] GetAcsBoxAccessElementsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsBoxAccessLevelsSlimInfoResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsBoxAccessLevelsSlimInfoResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsBoxAccessLevelSlimInfo[] GetAcsBoxAccessLevelsSlimInfoResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsConfiguratorSettingsByWorkplaceModuleResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsConfiguratorSettingsByWorkplaceModuleResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsConfiguratorInfo GetAcsConfiguratorSettingsByWorkplaceModuleResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsCustomDayResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsCustomDayResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsCustomDay GetAcsCustomDayResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsCustomDaysResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsCustomDaysResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsCustomDay[] GetAcsCustomDaysResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsDaySchedulesByOwnerResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsDaySchedulesByOwnerResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsDaySchedule[] GetAcsDaySchedulesByOwnerResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeForRemoteTerminalResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeeForRemoteTerminalResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public EmployeeInfo GetAcsEmployeeForRemoteTerminalResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeGroupsForReactionActionResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeeGroupsForReactionActionResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployeeGroupReactionInfo[] GetAcsEmployeeGroupsForReactionActionResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeGroupsForReactionEventResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeeGroupsForReactionEventResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployeeGroupReactionInfo[] GetAcsEmployeeGroupsForReactionEventResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeGroupsForReportParametersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeeGroupsForReportParametersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployeeGroupReportInfo[] GetAcsEmployeeGroupsForReportParametersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeIDsByTableNumbersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeeIDsByTableNumbersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] GetAcsEmployeeIDsByTableNumbersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeePhotoByTypeResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeePhotoByTypeResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public byte[] GetAcsEmployeePhotoByTypeResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeePhotoInfosResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeePhotoInfosResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployeePhotosInfo[] GetAcsEmployeePhotoInfosResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeePhotoResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeePhotoResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public byte[] GetAcsEmployeePhotoResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeeResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployeeFull GetAcsEmployeeResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeesByGroupResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeesByGroupResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployeeSlim[] GetAcsEmployeesByGroupResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeesByGroupsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeesByGroupsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployeeSlim[] GetAcsEmployeesByGroupsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeesByTableNumbersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeesByTableNumbersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployeeFull[] GetAcsEmployeesByTableNumbersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeesDocumentsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeesDocumentsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployeeDocumentsData GetAcsEmployeesDocumentsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeesGuidsByGroupsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeesGuidsByGroupsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] GetAcsEmployeesGuidsByGroupsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsEmployeesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public EmployeesInfoData2 GetAcsEmployeesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsKeysForEmployeeResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsKeysForEmployeeResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsKeyInfo[] GetAcsKeysForEmployeeResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsKeyInfo[] GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsKeysForEmployeeWithLostResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsKeysForEmployeeWithLostResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsKeyInfo[] GetAcsKeysForEmployeeWithLostResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsVehicleResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsVehicleResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsVehicle GetAcsVehicleResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsVehiclesByGroupResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsVehiclesByGroupResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsVehicle[] GetAcsVehiclesByGroupResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsVehiclesGuidsByGroupsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsVehiclesGuidsByGroupsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] GetAcsVehiclesGuidsByGroupsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsWeekSlimSchedulesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsWeekSlimSchedulesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsWeekScheduleSlim[] GetAcsWeekSlimSchedulesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsWorkDayWithTransferResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsWorkDayWithTransferResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsWorkDayWithTransfer GetAcsWorkDayWithTransferResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsWorkDaysWithTransferResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAcsWorkDaysWithTransferResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsWorkDayWithTransfer[] GetAcsWorkDaysWithTransferResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAdditionalFieldsForOwnersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAdditionalFieldsForOwnersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public OwnerAdditionalFieldsValue[] GetAdditionalFieldsForOwnersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAdditionalFieldsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAdditionalFieldsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AdditionalFieldValue[] GetAdditionalFieldsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAdditionalFieldsValueForOwnersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAdditionalFieldsValueForOwnersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public OwnerAdditionalFieldsValue[] GetAdditionalFieldsValueForOwnersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAdditionalFieldsValueResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAdditionalFieldsValueResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AdditionalFieldValue[] GetAdditionalFieldsValueResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAllBranchResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAllBranchResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public BranchData GetAllBranchResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAllNetsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAllNetsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LNetInfo[] GetAllNetsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAssignedAcsKeyByKeyNumberResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetAssignedAcsKeyByKeyNumberResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsKeyInfo GetAssignedAcsKeyByKeyNumberResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetBranchOfReportParametersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetBranchOfReportParametersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public BranchInfo[] GetBranchOfReportParametersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetBranchResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetBranchResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public BranchInfo GetBranchResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCardTypeResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetCardTypeResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public CardTypeInfo GetCardTypeResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetChildrenNetsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetChildrenNetsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LNetInfo[] GetChildrenNetsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDayTypesSlimInfoResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetDayTypesSlimInfoResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public DayTypeSlimInfo[] GetDayTypesSlimInfoResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDictionaryElementResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetDictionaryElementResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public DictionaryElementInfo GetDictionaryElementResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDictionaryElementsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetDictionaryElementsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public DictionaryElementsInfoData GetDictionaryElementsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDriverResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetDriverResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LDriverFullInfo GetDriverResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDriversByTypeResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetDriversByTypeResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LDriverFullInfo[] GetDriversByTypeResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDriversOfReactionEventResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetDriversOfReactionEventResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] GetDriversOfReactionEventResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetDriversOfReportParametersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetDriversOfReportParametersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] GetDriversOfReportParametersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmailAddressesIncludeRemovedEmployeesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmailAddressesIncludeRemovedEmployeesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public EmailAddressInfo[] GetEmailAddressesIncludeRemovedEmployeesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmailAddressesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmailAddressesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public EmailAddressInfo[] GetEmailAddressesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmailDistributionAddressesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmailDistributionAddressesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public EmailDistributionAddressInfo[] GetEmailDistributionAddressesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeFaceByIdResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeFaceByIdResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployeeFaceVectorFull GetEmployeeFaceByIdResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeFacesFullResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeFacesFullResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployeeFaceVectorFull[] GetEmployeeFacesFullResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeFacesIncludeRemovedEmployeesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeFacesIncludeRemovedEmployeesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployeeFaceVector[] GetEmployeeFacesIncludeRemovedEmployeesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeFacesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeFacesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployeeFaceVector[] GetEmployeeFacesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeGroupsOfReactionActionResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeGroupsOfReactionActionResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] GetEmployeeGroupsOfReactionActionResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeGroupsOfReactionEventResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeGroupsOfReactionEventResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] GetEmployeeGroupsOfReactionEventResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeGroupsOfReportParametersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeGroupsOfReportParametersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] GetEmployeeGroupsOfReportParametersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeSchedulesIncludeRemovedEmployeesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeSchedulesIncludeRemovedEmployeesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployeeSchedule[] GetEmployeeSchedulesIncludeRemovedEmployeesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeSchedulesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeSchedulesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AcsEmployeeSchedule[] GetEmployeeSchedulesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeeTimeTableResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeeTimeTableResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public WorkTimetableSlimInfo[] GetEmployeeTimeTableResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeesByAccessLevelResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeesByAccessLevelResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public EmployeeShortInfo[] GetEmployeesByAccessLevelResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeesOfReactionActionResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeesOfReactionActionResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] GetEmployeesOfReactionActionResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeesOfReactionEventResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeesOfReactionEventResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] GetEmployeesOfReactionEventResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEmployeesOfReportParametersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEmployeesOfReportParametersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] GetEmployeesOfReportParametersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEventsByDeviceIDsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEventsByDeviceIDsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LogData GetEventsByDeviceIDsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEventsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEventsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LogData GetEventsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetFavoriteFoldersByWorkplaceResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetFavoriteFoldersByWorkplaceResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public FavoriteFolderInfo[] GetFavoriteFoldersByWorkplaceResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetFavoriteFoldersWithEmployeeGroupsByWorkplaceResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetFavoriteFoldersWithEmployeeGroupsByWorkplaceResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public FavoriteFolderInfoWithEmployeeGroup[] GetFavoriteFoldersWithEmployeeGroupsByWorkplaceResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetFieldsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetFieldsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AdditionalFieldBase[] GetFieldsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIncidentResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetIncidentResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public IncidentElementFullInfo GetIncidentResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIncidentTemplatesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetIncidentTemplatesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public IncidentTemplateInfo[] GetIncidentTemplatesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIncidentTypeOfReportParametersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetIncidentTypeOfReportParametersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public IncidentTypeInfo[] GetIncidentTypeOfReportParametersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIncidentsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetIncidentsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public IncidentsInfoData GetIncidentsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetIvideonCameraDriversResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetIvideonCameraDriversResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public IvideonCameraDriverInfo[] GetIvideonCameraDriversResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetKeyByUidResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetKeyByUidResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public UidKeyInfo GetKeyByUidResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLastEventResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetLastEventResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LogData GetLastEventResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLicenseResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetLicenseResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public License GetLicenseResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetListAcsEmployeesByGroupResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetListAcsEmployeesByGroupResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public EmployeesInfoData GetListAcsEmployeesByGroupResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLocalNetResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetLocalNetResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LNetInfo GetLocalNetResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLogMessageSubtypesOfReactionEventResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetLogMessageSubtypesOfReactionEventResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LogMsgSubType[] GetLogMessageSubtypesOfReactionEventResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLogMessageSubtypesOfReportParametersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetLogMessageSubtypesOfReportParametersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LogMsgSubType[] GetLogMessageSubtypesOfReportParametersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLogMessageSubtypesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetLogMessageSubtypesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LogMessageSubtypeSlimInfo[] GetLogMessageSubtypesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLogMessageTypesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetLogMessageTypesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LogMessageTypeSlimInfo[] GetLogMessageTypesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetMifareProfilesFullInfoResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetMifareProfilesFullInfoResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public MifareProfileFullInfo GetMifareProfilesFullInfoResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetMifareProfilesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetMifareProfilesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public MifareProfileInfo[] GetMifareProfilesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetNetServersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetNetServersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LServerInfo[] GetNetServersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetNetworkChangesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetNetworkChangesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LNetworkChanges GetNetworkChangesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetNotificationResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetNotificationResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public NotificationInfo GetNotificationResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetNotifyResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetNotifyResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public NotificationState GetNotifyResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOrganizationForEmployeeResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetOrganizationForEmployeeResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public DictionaryElementInfo[] GetOrganizationForEmployeeResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPageFilteredEmployeesByGroupResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetPageFilteredEmployeesByGroupResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public EmployeesInfoData GetPageFilteredEmployeesByGroupResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPhoneNumbersIncludeRemovedEmployeesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetPhoneNumbersIncludeRemovedEmployeesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public PhoneNumberInfo[] GetPhoneNumbersIncludeRemovedEmployeesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPhoneNumbersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetPhoneNumbersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public PhoneNumberInfo[] GetPhoneNumbersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPhotoOrdersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetPhotoOrdersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public PhotoOrder[] GetPhotoOrdersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPhotoResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetPhotoResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public PhotoBank GetPhotoResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPhotoidentificationPersonalDataResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetPhotoidentificationPersonalDataResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public PhotoidentificationPersonalData[] GetPhotoidentificationPersonalDataResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPositionCodesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetPositionCodesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] GetPositionCodesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReactionEventsFromDevicesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetReactionEventsFromDevicesResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public ReactionEventsFromDevicesSlimInfo GetReactionEventsFromDevicesResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReactionExecuteProgramActionResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetReactionExecuteProgramActionResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public ReactionExecuteProgramActionSlimInfo GetReactionExecuteProgramActionResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReactionRecordVideoActionResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetReactionRecordVideoActionResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public ReactionRecordVideoActionSlimInfo GetReactionRecordVideoActionResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReactionSendEmailActionResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetReactionSendEmailActionResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public ReactionSendEmailActionSlimInfo GetReactionSendEmailActionResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReactionSendSMSActionResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetReactionSendSMSActionResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public ReactionSendSMSActionSlimInfo GetReactionSendSMSActionResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRemoteTerminalInfoByWorkplaceModuleIdResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetRemoteTerminalInfoByWorkplaceModuleIdResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public RemoteTerminalInfo GetRemoteTerminalInfoByWorkplaceModuleIdResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetReportsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetReportsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public ReportSlimInfo[] GetReportsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetRootServerDriversResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetRootServerDriversResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LDriverFullInfo[] GetRootServerDriversResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetScreenCellCameraContentResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetScreenCellCameraContentResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public CellContentCameraInfo GetScreenCellCameraContentResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetScreenCellPhotoIdentificationContentResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetScreenCellPhotoIdentificationContentResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public CellContentFotoIdentificationInfo GetScreenCellPhotoIdentificationContentResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetScreenLayoutForWorkplaceModuleResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetScreenLayoutForWorkplaceModuleResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public ScreenLayoutInfo GetScreenLayoutForWorkplaceModuleResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetServerDriversFullInfoResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetServerDriversFullInfoResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LDriverFullInfo[] GetServerDriversFullInfoResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetServerResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetServerResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LServerInfo GetServerResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetSubdivisionsForEmployeeResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetSubdivisionsForEmployeeResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public DictionaryElementInfo[] GetSubdivisionsForEmployeeResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetSwitchedOffLogDriversOfWorkplaceResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetSwitchedOffLogDriversOfWorkplaceResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] GetSwitchedOffLogDriversOfWorkplaceResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetSwitchedOffLogMessageSubtypesOfWorkplaceResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetSwitchedOffLogMessageSubtypesOfWorkplaceResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public LogMsgSubType[] GetSwitchedOffLogMessageSubtypesOfWorkplaceResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTagsByAccessLevelIDResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetTagsByAccessLevelIDResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public AccessLevelTagsData[] GetTagsByAccessLevelIDResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTagsByBoxAccessLevelIDResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetTagsByBoxAccessLevelIDResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public BoxAccessLevelTagsData[] GetTagsByBoxAccessLevelIDResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTagsByEmployeeGroupIDResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetTagsByEmployeeGroupIDResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public EmployeeGroupTagsData[] GetTagsByEmployeeGroupIDResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTagsByMifareProfileIDResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetTagsByMifareProfileIDResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public MifareProfileTagsData[] GetTagsByMifareProfileIDResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetTagsByReportIDResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetTagsByReportIDResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public ReportTagsData[] GetTagsByReportIDResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUidsKeysResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetUidsKeysResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public UidKeyInfo[] GetUidsKeysResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUnResolvedPhotoBankDetailsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetUnResolvedPhotoBankDetailsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public PhotoBankShort[] GetUnResolvedPhotoBankDetailsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVariableResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetVariableResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public VariableInfo GetVariableResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVehicleTypesOfReportParametersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetVehicleTypesOfReportParametersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] GetVehicleTypesOfReportParametersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public VisitorsScoreboardWorkplaceModuleInfo GetVisitorsScoreboardSettingsByWorkplaceModuleIdResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetWorkSchedulesSlimInfoResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetWorkSchedulesSlimInfoResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public WorkScheduleSlimInfo[] GetWorkSchedulesSlimInfoResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetWorkTimeTableResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetWorkTimeTableResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public WorkTimetableSlimInfo[] GetWorkTimeTableResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetWorkZoneVisitorsCountResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetWorkZoneVisitorsCountResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public WorkZoneVisitorsCountDTO GetWorkZoneVisitorsCountResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetWorkZonesAccessPointsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetWorkZonesAccessPointsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public WorkZonesAccessPointSlimInfo[] GetWorkZonesAccessPointsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetWorkZonesByEmployeeGroupIDResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetWorkZonesByEmployeeGroupIDResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public WorkZonesData GetWorkZonesByEmployeeGroupIDResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetWorkZonesOfReportParametersResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetWorkZonesOfReportParametersResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string[] GetWorkZonesOfReportParametersResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="GetWorkZonesSlimInfoResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetWorkZonesSlimInfoResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public WorkZoneSlimInfo[] GetWorkZonesSlimInfoResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="PutNotifyResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class PutNotifyResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string PutNotifyResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SearchEmployeeResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class SearchEmployeeResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public long SearchEmployeeResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SearchFirebirdIncidentsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class SearchFirebirdIncidentsResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public FirebirdIncidentEventsResult[] SearchFirebirdIncidentsResult;
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="ProcessResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class ProcessResponse {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SendEmailResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class SendEmailResponse {
    }

    [System.ServiceModel.MessageContractAttribute(WrapperName="SetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class SetVisitorsScoreboardSettingsByWorkplaceModuleIdResponse {
    }
}
