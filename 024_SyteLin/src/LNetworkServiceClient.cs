[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class LNetworkServiceClient : System.ServiceModel.ClientBase<INetworkService>, INetworkService {
    public LNetworkServiceClient() {
    }

    public LNetworkServiceClient(string endpointConfigurationName) : base(endpointConfigurationName) {
    }

    public LNetworkServiceClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress) {
    }

    public LNetworkServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress) {
    }

    public LNetworkServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress) {
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation.PhoneNumberInfo[] GetPhoneNumbers(SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation.PhoneNumberOwner owner, System.Guid ownerId) {
        return base.Channel.GetPhoneNumbers(owner, ownerId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSchedule[] GetEmployeeSchedules(System.Guid employeeId) {
        return base.Channel.GetEmployeeSchedules(employeeId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation.EmailDistributionAddressInfo[] GetEmailDistributionAddresses() {
        return base.Channel.GetEmailDistributionAddresses();
    }

    public void SendEmail(System.Guid emailDistributionAddressId, string subject, string message, string toEmailAddress) {
        base.Channel.SendEmail(emailDistributionAddressId, subject, message, toEmailAddress);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields.AdditionalFieldBase[] GetFields(SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields.OwnerFieldType ownerType) {
        return base.Channel.GetFields(ownerType);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields.AdditionalFieldValue[] GetAdditionalFieldsValue(SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields.OwnerFieldType ownerType, System.Guid ownerId) {
        return base.Channel.GetAdditionalFieldsValue(ownerType, ownerId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Photo.PhotoOrder[] GetPhotoOrders(SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields.OwnerFieldType ownerType) {
        return base.Channel.GetPhotoOrders(ownerType);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Tag.EmployeeGroupTagsData[] GetTagsByEmployeeGroupID(System.Guid employeeGroupID) {
        return base.Channel.GetTagsByEmployeeGroupID(employeeGroupID);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Tag.AccessLevelTagsData[] GetTagsByAccessLevelID(System.Guid accessLevelID) {
        return base.Channel.GetTagsByAccessLevelID(accessLevelID);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Tag.ResourceTagsData[] GetTagsByResourceID(System.Guid resourceID) {
        return base.Channel.GetTagsByResourceID(resourceID);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Tag.TagFullInfo[] GetTags() {
        return base.Channel.GetTags();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Reaction.ReactionSlimInfo[] GetReactions() {
        return base.Channel.GetReactions();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Reaction.ReactionFullInfo GetReactionFullInfo(System.Guid id) {
        return base.Channel.GetReactionFullInfo(id);
    }

    public System.Guid[] GetEmployeesOfReactionAction(System.Guid actionId) {
        return base.Channel.GetEmployeesOfReactionAction(actionId);
    }

    public System.Guid[] GetEmployeeGroupsOfReactionAction(System.Guid actionId) {
        return base.Channel.GetEmployeeGroupsOfReactionAction(actionId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Reaction.ReactionSendSMSActionSlimInfo GetReactionSendSMSAction(System.Guid id) {
        return base.Channel.GetReactionSendSMSAction(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Reaction.ReactionSendEmailActionSlimInfo GetReactionSendEmailAction(System.Guid id) {
        return base.Channel.GetReactionSendEmailAction(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Reaction.ReactionExecuteProgramActionSlimInfo GetReactionExecuteProgramAction(System.Guid id) {
        return base.Channel.GetReactionExecuteProgramAction(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Reaction.ReactionRecordVideoActionSlimInfo GetReactionRecordVideoAction(System.Guid id) {
        return base.Channel.GetReactionRecordVideoAction(id);
    }

    public System.Guid[] GetEmployeesOfReactionEvent(System.Guid eventId) {
        return base.Channel.GetEmployeesOfReactionEvent(eventId);
    }

    public System.Guid[] GetEmployeeGroupsOfReactionEvent(System.Guid eventId) {
        return base.Channel.GetEmployeeGroupsOfReactionEvent(eventId);
    }

    public System.Guid[] GetDriversOfReactionEvent(System.Guid eventId) {
        return base.Channel.GetDriversOfReactionEvent(eventId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgSubType[] GetLogMessageSubtypesOfReactionEvent(System.Guid id) {
        return base.Channel.GetLogMessageSubtypesOfReactionEvent(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgSubType[] GetSwitchedOffLogMessageSubtypesOfWorkplace(System.Guid id) {
        return base.Channel.GetSwitchedOffLogMessageSubtypesOfWorkplace(id);
    }

    public System.Guid[] GetSwitchedOffLogDriversOfWorkplace(System.Guid id) {
        return base.Channel.GetSwitchedOffLogDriversOfWorkplace(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Reaction.ReactionEventsFromDevicesSlimInfo GetReactionEventsFromDevices(System.Guid id) {
        return base.Channel.GetReactionEventsFromDevices(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.VariableInfo GetVariable(string name) {
        return base.Channel.GetVariable(name);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.LNetInfo[] GetChildrenNets(System.Guid id) {
        return base.Channel.GetChildrenNets(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.LNetInfo[] GetAllNets() {
        return base.Channel.GetAllNets();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.LNetInfo GetLocalNet() {
        return base.Channel.GetLocalNet();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.LServerInfo[] GetNetServers(System.Guid id) {
        return base.Channel.GetNetServers(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.LServerInfo GetServer(System.Guid id) {
        return base.Channel.GetServer(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.LDriverFullInfo[] GetRootServerDrivers(System.Guid serverId) {
        return base.Channel.GetRootServerDrivers(serverId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.LDriverFullInfo[] GetServerDriversFullInfo(System.Guid serverID, System.Nullable<System.Guid> workplaceModuleId) {
        return base.Channel.GetServerDriversFullInfo(serverID, workplaceModuleId);
    }

    public SyteLin.BeltaNo.Net.Services.Entities.LNetworkChanges GetNetworkChanges(System.Guid connectionId) {
        return base.Channel.GetNetworkChanges(connectionId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.LDriverFullInfo GetDriver(System.Guid driverID) {
        return base.Channel.GetDriver(driverID);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMessageTypeSlimInfo[] GetLogMessageTypes() {
        return base.Channel.GetLogMessageTypes();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMessageSubtypeSlimInfo[] GetLogMessageSubtypes() {
        return base.Channel.GetLogMessageSubtypes();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogData GetEvents(long fromMessageId, System.DateTime fromDateTime, System.DateTime toDateTime, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgType[] msgTypes, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgSubType[] msgSubTypes, System.Guid[] subjectIDs, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogSubjectType subjectType, int pageNumber, int pageSize, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMessageSortedColumn sortedColumn, SyteLin.BeltaNo.DAL.Entities.Entity.SortOrder sortOrder) {
        return base.Channel.GetEvents(fromMessageId, fromDateTime, toDateTime, msgTypes, msgSubTypes, subjectIDs, subjectType, pageNumber, pageSize, sortedColumn, sortOrder);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogData GetLastEvent(SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgType[] msgTypes, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgSubType[] msgSubTypes, System.Guid[] subjectIDs, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogSubjectType subjectType) {
        return base.Channel.GetLastEvent(msgTypes, msgSubTypes, subjectIDs, subjectType);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogData GetEventsByDeviceIDs(long fromMessageId, System.DateTime fromDateTime, System.DateTime toDateTime, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgType[] msgTypes, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgSubType[] msgSubTypes, System.Guid[] deviceIDs, System.Guid[] subjectIDs, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogSubjectType subjectType, int pageNumber, int pageSize, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMessageSortedColumn sortedColumn, SyteLin.BeltaNo.DAL.Entities.Entity.SortOrder sortOrder) {
        return base.Channel.GetEventsByDeviceIDs(fromMessageId, fromDateTime, toDateTime, msgTypes, msgSubTypes, deviceIDs, subjectIDs, subjectType, pageNumber, pageSize, sortedColumn, sortOrder);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogData GetLastEventByDeviceIDs(SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgType[] msgTypes, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgSubType[] msgSubTypes, System.Guid[] deviceIDs, System.Guid[] subjectIDs, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogSubjectType subjectType) {
        return base.Channel.GetLastEventByDeviceIDs(msgTypes, msgSubTypes, deviceIDs, subjectIDs, subjectType);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogData GetEventsByDeviceTypes(long fromMessageId, System.DateTime fromDateTime, System.DateTime toDateTime, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgType[] msgTypes, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgSubType[] msgSubTypes, string[] deviceTypes, System.Guid[] subjectIDs, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogSubjectType subjectType, int pageNumber, int pageSize, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMessageSortedColumn sortedColumn, SyteLin.BeltaNo.DAL.Entities.Entity.SortOrder sortOrder) {
        return base.Channel.GetEventsByDeviceTypes(fromMessageId, fromDateTime, toDateTime, msgTypes, msgSubTypes, deviceTypes, subjectIDs, subjectType, pageNumber, pageSize, sortedColumn, sortOrder);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogData GetLastEventByDeviceTypes(SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgType[] msgTypes, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgSubType[] msgSubTypes, string[] deviceTypes, System.Guid[] subjectIDs, SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogSubjectType subjectType) {
        return base.Channel.GetLastEventByDeviceTypes(msgTypes, msgSubTypes, deviceTypes, subjectIDs, subjectType);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Security.LUser GetUser(System.Guid id) {
        return base.Channel.GetUser(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Security.LUsersData GetUsers(int pageNumber, int pageSize, SyteLin.BeltaNo.DAL.Entities.Entity.Security.UserSortedColumn sortedColumn, SyteLin.BeltaNo.DAL.Entities.Entity.SortOrder sortOrder) {
        return base.Channel.GetUsers(pageNumber, pageSize, sortedColumn, sortOrder);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Security.LUserGroup GetUserGroup(System.Guid id) {
        return base.Channel.GetUserGroup(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Security.LUserGroupsData GetUserGroups(int pageNumber, int pageSize, SyteLin.BeltaNo.DAL.Entities.Entity.Security.UserGroupSortedColumn sortedColumn, SyteLin.BeltaNo.DAL.Entities.Entity.SortOrder sortOrder) {
        return base.Channel.GetUserGroups(pageNumber, pageSize, sortedColumn, sortOrder);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Security.LUserGroupsData GetUserGroupsByUserID(System.Guid userID, int pageNumber, int pageSize, SyteLin.BeltaNo.DAL.Entities.Entity.Security.UserGroupSortedColumn sortedColumn, SyteLin.BeltaNo.DAL.Entities.Entity.SortOrder sortOrder) {
        return base.Channel.GetUserGroupsByUserID(userID, pageNumber, pageSize, sortedColumn, sortOrder);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Security.LUsersData GetUsersByUserGroupID(System.Guid userGroupID, int pageNumber, int pageSize, SyteLin.BeltaNo.DAL.Entities.Entity.Security.UserSortedColumn sortedColumn, SyteLin.BeltaNo.DAL.Entities.Entity.SortOrder sortOrder) {
        return base.Channel.GetUsersByUserGroupID(userGroupID, pageNumber, pageSize, sortedColumn, sortOrder);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Security.ClaimInfo GetClaim(System.Guid claimId) {
        return base.Channel.GetClaim(claimId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Security.ClaimInfo[] GetClaimsForUserGroup(System.Guid userGroupId) {
        return base.Channel.GetClaimsForUserGroup(userGroupId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Security.ClaimInfo[] GetClaimsForUserByUserId(System.Guid userId) {
        return base.Channel.GetClaimsForUserByUserId(userId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Security.ClaimInfo[] GetClaimsForUserByUserLogin(string login) {
        return base.Channel.GetClaimsForUserByUserLogin(login);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsDaySchedule[] GetAcsDaySchedules() {
        return base.Channel.GetAcsDaySchedules();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsDaySchedule[] GetAcsDaySchedulesByOwner(SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsScheduleOwnerType owner) {
        return base.Channel.GetAcsDaySchedulesByOwner(owner);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsDaySchedule GetAcsDaySchedule(System.Guid id) {
        return base.Channel.GetAcsDaySchedule(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsDaySchedule GetAcsDayScheduleByOwner(System.Guid id, SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsScheduleOwnerType owner) {
        return base.Channel.GetAcsDayScheduleByOwner(id, owner);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsMultiDaySchedule[] GetAcsMultiDaySchedules() {
        return base.Channel.GetAcsMultiDaySchedules();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsMultiDaySchedule GetAcsMultiDaySchedule(System.Guid id) {
        return base.Channel.GetAcsMultiDaySchedule(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsWeekScheduleSlim[] GetAcsWeekSlimSchedules() {
        return base.Channel.GetAcsWeekSlimSchedules();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsWeekScheduleFull[] GetAcsWeekFullSchedules() {
        return base.Channel.GetAcsWeekFullSchedules();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsWeekScheduleFull GetAcsWeekSchedule(System.Guid id) {
        return base.Channel.GetAcsWeekSchedule(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsCustomDay[] GetAcsCustomDays() {
        return base.Channel.GetAcsCustomDays();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsCustomDay GetAcsCustomDay(System.Guid id) {
        return base.Channel.GetAcsCustomDay(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsWorkDayWithTransfer[] GetAcsWorkDaysWithTransfer() {
        return base.Channel.GetAcsWorkDaysWithTransfer();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule.AcsWorkDayWithTransfer GetAcsWorkDayWithTransfer(System.Guid id) {
        return base.Channel.GetAcsWorkDayWithTransfer(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.LEmployeePositionInfo GetEmployeePosition(System.Guid id) {
        return base.Channel.GetEmployeePosition(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.LEmployeePositionsData GetEmployeePositions(int pageNumber, int pageSize, SyteLin.BeltaNo.DAL.Entities.Entity.ACS.EmployeePositionSortedColumn sortedColumn, SyteLin.BeltaNo.DAL.Entities.Entity.SortOrder sortOrder) {
        return base.Channel.GetEmployeePositions(pageNumber, pageSize, sortedColumn, sortOrder);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.AcsEmployeeGroup[] GetAcsEmployeeGroups() {
        return base.Channel.GetAcsEmployeeGroups();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.AcsEmployeeGroup[] GetAcsEmployeeGroupsByTags(System.Guid[] tagsIds, bool withoutTags) {
        return base.Channel.GetAcsEmployeeGroupsByTags(tagsIds, withoutTags);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.AcsEmployeeGroup GetAcsEmployeeGroup(System.Guid id) {
        return base.Channel.GetAcsEmployeeGroup(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.AcsEmployeeGroupReactionInfo[] GetAcsEmployeeGroupsForReactionEvent(System.Guid reactionEventId) {
        return base.Channel.GetAcsEmployeeGroupsForReactionEvent(reactionEventId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.AcsEmployeeGroupReactionInfo[] GetAcsEmployeeGroupsForReactionAction(System.Guid reactionActiond) {
        return base.Channel.GetAcsEmployeeGroupsForReactionAction(reactionActiond);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSlim[] GetAcsEmployeesByGroup(System.Guid groupId) {
        return base.Channel.GetAcsEmployeesByGroup(groupId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSlim[] GetAcsEmployeesByGroups(System.Guid[] groupIds) {
        return base.Channel.GetAcsEmployeesByGroups(groupIds);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.AcsEmployeeFull GetAcsEmployee(System.Guid id) {
        return base.Channel.GetAcsEmployee(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.AcsEmployeeDocumentsData GetAcsEmployeesDocuments(System.Guid id) {
        return base.Channel.GetAcsEmployeesDocuments(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.AcsEmployeePhotosInfo[] GetAcsEmployeePhotoInfos(bool includeRemovedEmployees) {
        return base.Channel.GetAcsEmployeePhotoInfos(includeRemovedEmployees);
    }

    public byte[] GetAcsEmployeePhoto(System.Guid employeeId, int photoNumber) {
        return base.Channel.GetAcsEmployeePhoto(employeeId, photoNumber);
    }

    public byte[] GetAcsEmployeePhotoByType(System.Guid employeeId, int photoNumber, SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.EmployeeImageType imageType) {
        return base.Channel.GetAcsEmployeePhotoByType(employeeId, photoNumber, imageType);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AcsKeys.AcsKeyInfo[] GetAcsKeysForEmployee(System.Guid employeeId) {
        return base.Channel.GetAcsKeysForEmployee(employeeId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AcsKeys.AcsKeyInfo GetAssignedAcsKeyByKeyNumber(long keyNumber) {
        return base.Channel.GetAssignedAcsKeyByKeyNumber(keyNumber);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkTimetableSlimInfo[] GetWorkTimeTable(System.Guid workScheduleId, System.DateTime filterDateTime) {
        return base.Channel.GetWorkTimeTable(workScheduleId, filterDateTime);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkTimetableSlimInfo[] GetEmployeeTimeTable(System.Guid employeeId, System.DateTime filterDateTime) {
        return base.Channel.GetEmployeeTimeTable(employeeId, filterDateTime);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.DayTypeSlimInfo[] GetDayTypesSlimInfo() {
        return base.Channel.GetDayTypesSlimInfo();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkScheduleSlimInfo[] GetWorkSchedulesSlimInfo() {
        return base.Channel.GetWorkSchedulesSlimInfo();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkZoneSlimInfo[] GetWorkZonesSlimInfo() {
        return base.Channel.GetWorkZonesSlimInfo();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkZonesAccessPointSlimInfo[] GetWorkZonesAccessPoints(System.Guid workZoneId) {
        return base.Channel.GetWorkZonesAccessPoints(workZoneId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccessLevelSlimInfo[] GetAcsAccessLevelsSlimInfo() {
        return base.Channel.GetAcsAccessLevelsSlimInfo();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointDriverInfo[] GetAcsAccessPointDrivers() {
        return base.Channel.GetAcsAccessPointDrivers();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSlimInfo[] GetAcsAccessPoints(System.Guid accessLevelId) {
        return base.Channel.GetAcsAccessPoints(accessLevelId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkZoneSlimInfo[] GetWorkZonesByDriverID(System.Guid driverID) {
        return base.Channel.GetWorkZonesByDriverID(driverID);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkZonesData GetWorkZonesByEmployeeID(System.Guid employeeID, int pageNumber, int pageSize, SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkZoneSortedColumn sortedColumn, SyteLin.BeltaNo.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkZonesOwner workZonesOwner) {
        return base.Channel.GetWorkZonesByEmployeeID(employeeID, pageNumber, pageSize, sortedColumn, sortOrder, workZonesOwner);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkZonesData GetWorkZonesByEmployeeGroupID(System.Guid employeeGroupID, int pageNumber, int pageSize, SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkZoneSortedColumn sortedColumn, SyteLin.BeltaNo.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkZonesOwner workZonessOwner) {
        return base.Channel.GetWorkZonesByEmployeeGroupID(employeeGroupID, pageNumber, pageSize, sortedColumn, sortOrder, workZonessOwner);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkSchedulesData GetWorkSchedulesByEmployeeID(System.Guid employeeID, int pageNumber, int pageSize, SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkScheduleSortedColumn sortedColumn, SyteLin.BeltaNo.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkSchedulesOwner workSchedulesOwner) {
        return base.Channel.GetWorkSchedulesByEmployeeID(employeeID, pageNumber, pageSize, sortedColumn, sortOrder, workSchedulesOwner);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkSchedulesData GetWorkSchedulesByEmployeeGroupID(System.Guid employeeGroupID, int pageNumber, int pageSize, SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkScheduleSortedColumn sortedColumn, SyteLin.BeltaNo.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking.WorkSchedulesOwner workSchedulesOwner) {
        return base.Channel.GetWorkSchedulesByEmployeeGroupID(employeeGroupID, pageNumber, pageSize, sortedColumn, sortOrder, workSchedulesOwner);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.WorkplaceInfo[] GetWorkplaces() {
        return base.Channel.GetWorkplaces();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_IIDK_SlimInfo[] GetMELREMEX_IIDKs() {
        return base.Channel.GetMELREMEX_IIDKs();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_Driver_SlimInfo[] GetMELREMEX_Drivers(System.Guid integrationPointId) {
        return base.Channel.GetMELREMEX_Drivers(integrationPointId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_Slave_SlimInfo[] GetMELREMEX_IIDK_Slaves(System.Guid iidkId) {
        return base.Channel.GetMELREMEX_IIDK_Slaves(iidkId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_DriverEventPlaybackSlimInfo[] Get_MELREMEX_DriverEventsPlayback(int driverId) {
        return base.Channel.Get_MELREMEX_DriverEventsPlayback(driverId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.MapsWorkplace.MapInfo[] GetAllMaps(System.Guid mapsWorkplaceModuleId) {
        return base.Channel.GetAllMaps(mapsWorkplaceModuleId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.MapsWorkplace.MapInfo GetMapById(System.Guid id) {
        return base.Channel.GetMapById(id);
    }

    public byte[] GetMapImage(System.Guid id) {
        return base.Channel.GetMapImage(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.Workplace.AcsConfiguratorInfo GetAcsConfiguratorSettingsByWorkplaceModule(System.Guid id) {
        return base.Channel.GetAcsConfiguratorSettingsByWorkplaceModule(id);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.ScreenLayoutInfo GetScreenLayoutForWorkplaceModule(System.Guid moduleId) {
        return base.Channel.GetScreenLayoutForWorkplaceModule(moduleId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification.CellContentFotoIdentificationInfo GetScreenCellPhotoIdentificationContent(System.Guid cellId) {
        return base.Channel.GetScreenCellPhotoIdentificationContent(cellId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.Camera.CellContentCameraInfo GetScreenCellCameraContent(System.Guid cellId) {
        return base.Channel.GetScreenCellCameraContent(cellId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.IvidionCamera.IvideonCameraDriverInfo[] GetIvideonCameraDrivers() {
        return base.Channel.GetIvideonCameraDrivers();
    }

    public SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation.EmailAddressInfo[] GetEmailAddresses(SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation.EmailAddressOwner owner, System.Guid ownerId) {
        return base.Channel.GetEmailAddresses(owner, ownerId);
    }

    public System.Guid Connect() {
        return base.Channel.Connect();
    }

    public void Disconnect(System.Guid connectionId) {
        base.Channel.Disconnect(connectionId);
    }

    public SyteLin.BeltaNo.DAL.Entities.Notifications.NotificationInfo GetNotification(System.Guid connectionId) {
        return base.Channel.GetNotification(connectionId);
    }

    public void Process(SyteLin.BeltaNo.Net.Services.Entities.Operation operation, System.Guid connectionId) {
        base.Channel.Process(operation, connectionId);
    }

    public bool IsSessionExists(System.Guid guid) {
        return base.Channel.IsSessionExists(guid);
    }
}
