#pragma warning disable 1591

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class LNetworkConfigurationServiceClient : System.ServiceModel.ClientBase<INetworkConfigurationService>, INetworkConfigurationService {
    
    public LNetworkConfigurationServiceClient() {
    }
    
    public LNetworkConfigurationServiceClient(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }
    
    public LNetworkConfigurationServiceClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public LNetworkConfigurationServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    public LNetworkConfigurationServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress) {
    }
    
    public void SaveReaction(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionSaveData data) {
        base.Channel.SaveReaction(id, data);
    }
    
    public void RemoveReaction(System.Guid id) {
        base.Channel.RemoveReaction(id);
    }
    
    public System.Guid AddReactionAction(System.Guid reactionId, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionActionType actionType, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionActionSaveData data) {
        return base.Channel.AddReactionAction(reactionId, actionType, data);
    }
    
    public void SaveReactionActionCommonData(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionActionSaveData data) {
        base.Channel.SaveReactionActionCommonData(id, data);
    }
    
    public void RemoveReactionActions(System.Guid[] actionIds) {
        base.Channel.RemoveReactionActions(actionIds);
    }
    
    public void AddEmployeesToReactionAction(System.Guid actionId, System.Guid[] employeeIds) {
        base.Channel.AddEmployeesToReactionAction(actionId, employeeIds);
    }
    
    public void RemoveEmployeesFromReactionAction(System.Guid actionId, System.Guid[] employeeIds) {
        base.Channel.RemoveEmployeesFromReactionAction(actionId, employeeIds);
    }
    
    public void AddEmployeeGroupsToReactionAction(System.Guid actionId, System.Guid[] employeeGroupIds) {
        base.Channel.AddEmployeeGroupsToReactionAction(actionId, employeeGroupIds);
    }
    
    public void RemoveEmployeeGroupsFromReactionAction(System.Guid actionId, System.Guid[] employeeGroupIds) {
        base.Channel.RemoveEmployeeGroupsFromReactionAction(actionId, employeeGroupIds);
    }
    
    public void SaveReactionSendSMSAction(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionSendSMSActionSaveData data) {
        base.Channel.SaveReactionSendSMSAction(id, data);
    }
    
    public void SaveReactionSendEmailAction(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionSendEmailActionSaveData data) {
        base.Channel.SaveReactionSendEmailAction(id, data);
    }
    
    public void SaveReactionExecuteProgramAction(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionExecuteProgramActionSaveData data) {
        base.Channel.SaveReactionExecuteProgramAction(id, data);
    }
    
    public void SaveReactionRecordVideoAction(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionRecordVideoActionSaveData data) {
        base.Channel.SaveReactionRecordVideoAction(id, data);
    }
    
    public System.Guid AddReactionEvent(System.Guid reactionId, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionEventType eventType, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionEventSaveData data) {
        return base.Channel.AddReactionEvent(reactionId, eventType, data);
    }
    
    public void SaveReactionEventCommonData(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionEventSaveData data) {
        base.Channel.SaveReactionEventCommonData(id, data);
    }
    
    public void RemoveReactionEvents(System.Guid[] eventIds) {
        base.Channel.RemoveReactionEvents(eventIds);
    }
    
    public void AddEmployeesToReactionEvent(System.Guid eventId, System.Guid[] employeeIds) {
        base.Channel.AddEmployeesToReactionEvent(eventId, employeeIds);
    }
    
    public void RemoveEmployeesFromReactionEvent(System.Guid eventId, System.Guid[] employeeIds) {
        base.Channel.RemoveEmployeesFromReactionEvent(eventId, employeeIds);
    }
    
    public void AddEmployeeGroupsToReactionEvent(System.Guid eventId, System.Guid[] employeeGroupIds) {
        base.Channel.AddEmployeeGroupsToReactionEvent(eventId, employeeGroupIds);
    }
    
    public void RemoveEmployeeGroupsFromReactionEvent(System.Guid eventId, System.Guid[] employeeGroupIds) {
        base.Channel.RemoveEmployeeGroupsFromReactionEvent(eventId, employeeGroupIds);
    }
    
    public void AddDriversToReactionEvent(System.Guid eventId, System.Guid[] driverIds) {
        base.Channel.AddDriversToReactionEvent(eventId, driverIds);
    }
    
    public void RemoveDriversFromReactionEvent(System.Guid eventId, System.Guid[] driverIds) {
        base.Channel.RemoveDriversFromReactionEvent(eventId, driverIds);
    }
    
    public void AddLogMessageSubtypesToReactionEvent(System.Guid eventId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
        base.Channel.AddLogMessageSubtypesToReactionEvent(eventId, subtypes);
    }
    
    public void RemoveLogMessageSubtypesFromReactionEvent(System.Guid eventId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
        base.Channel.RemoveLogMessageSubtypesFromReactionEvent(eventId, subtypes);
    }
    
    public void AddSwitchedOffLogMessageSubtypesToWorkplace(System.Guid workplaceId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
        base.Channel.AddSwitchedOffLogMessageSubtypesToWorkplace(workplaceId, subtypes);
    }
    
    public void RemoveSwitchedOffLogMessageSubtypesFromWorkplace(System.Guid workplaceId, SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgSubType[] subtypes) {
        base.Channel.RemoveSwitchedOffLogMessageSubtypesFromWorkplace(workplaceId, subtypes);
    }
    
    public void AddSwitchedOffLogDriversToWorkplace(System.Guid workplaceId, System.Guid[] driverIds) {
        base.Channel.AddSwitchedOffLogDriversToWorkplace(workplaceId, driverIds);
    }
    
    public void RemoveSwitchedOffLogDriversFromWorkplace(System.Guid workplaceId, System.Guid[] driverIds) {
        base.Channel.RemoveSwitchedOffLogDriversFromWorkplace(workplaceId, driverIds);
    }
    
    public void SaveReactionEventsFromDevices(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionEventsFromDevicesSaveData data) {
        base.Channel.SaveReactionEventsFromDevices(id, data);
    }
    
    public void Import(byte[] data) {
        base.Channel.Import(data);
    }
    
    public SyteLin.RusGuard.Net.Services.Entities.DeviceDriverInfo[] UpdateDeviceDrivers(SyteLin.RusGuard.Net.Services.Entities.DeviceDriverInfo[] driversTreeInfo) {
        return base.Channel.UpdateDeviceDrivers(driversTreeInfo);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceInfo AddWorkplace(SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceSaveData data) {
        return base.Channel.AddWorkplace(data);
    }
    
    public void SaveWorkplace(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceSaveData data) {
        base.Channel.SaveWorkplace(id, data);
    }
    
    public void RemoveWorkplace(System.Guid id) {
        base.Channel.RemoveWorkplace(id);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceModuleInfo AddWorkplaceModule(System.Guid workplaceId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceModuleType moduleType, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceModuleSaveData data) {
        return base.Channel.AddWorkplaceModule(workplaceId, moduleType, data);
    }
    
    public void SaveWorkplaceModule(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.WorkplaceModuleSaveData data) {
        base.Channel.SaveWorkplaceModule(id, data);
    }
    
    public void RemoveWorkplaceModule(System.Guid id) {
        base.Channel.RemoveWorkplaceModule(id);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.MapInfo AddRootMap(System.Guid mapsWorkplaceModuleId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.MapSaveData data) {
        return base.Channel.AddRootMap(mapsWorkplaceModuleId, data);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.MapInfo AddMap(System.Guid rootMapId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.MapSaveData data) {
        return base.Channel.AddMap(rootMapId, data);
    }
    
    public void SaveMap(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.MapSaveData data) {
        base.Channel.SaveMap(id, data);
    }
    
    public void RemoveMap(System.Guid id) {
        base.Channel.RemoveMap(id);
    }
    
    public void SetMapImage(System.Guid mapId, byte[] image) {
        base.Channel.SetMapImage(mapId, image);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.DriverFigureInfo AddDriverFigureToMap(System.Guid mapId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.DriverFigureSaveData data) {
        return base.Channel.AddDriverFigureToMap(mapId, data);
    }
    
    public void UpdateDriverFigureOnTheMap(System.Guid driverFigureId, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.MapsWorkplace.DriverFigureSaveData data) {
        base.Channel.UpdateDriverFigureOnTheMap(driverFigureId, data);
    }
    
    public void RemoveDriverFigureFromMap(System.Guid driverFigureId) {
        base.Channel.RemoveDriverFigureFromMap(driverFigureId);
    }
    
    public void SetAcsConfiguratorSettingsByWorkplaceModule(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Workplace.AcsConfiguratorSaveData data) {
        base.Channel.SetAcsConfiguratorSettingsByWorkplaceModule(id, data);
    }
    
    public string GetReportingServicesUrl() {
        return base.Channel.GetReportingServicesUrl();
    }
    
    public void AddWorkSchedulesToEmployee(System.Guid employeeID, System.Guid[] workScheduleIDs, bool partOfCreateOperation) {
        base.Channel.AddWorkSchedulesToEmployee(employeeID, workScheduleIDs, partOfCreateOperation);
    }
    
    public void AddWorkSchedulesToEmployeeGroup(System.Guid employeeGroupID, System.Guid[] workScheduleIDs) {
        base.Channel.AddWorkSchedulesToEmployeeGroup(employeeGroupID, workScheduleIDs);
    }
    
    public void RemoveWorkSchedulesFromEmployee(System.Guid employeeID, System.Guid[] workScheduleIDs) {
        base.Channel.RemoveWorkSchedulesFromEmployee(employeeID, workScheduleIDs);
    }
    
    public void RemoveWorkSchedulesFromEmployeeGroup(System.Guid employeeGroupID, System.Guid[] workScheduleIDs) {
        base.Channel.RemoveWorkSchedulesFromEmployeeGroup(employeeGroupID, workScheduleIDs);
    }
    
    public void SetUseEmployeeParentWorkSchedule(System.Guid employeeID, bool isUseParentWorkSchedule, bool partOfCreateOperation) {
        base.Channel.SetUseEmployeeParentWorkSchedule(employeeID, isUseParentWorkSchedule, partOfCreateOperation);
    }
    
    public void SetUseEmployeeGroupParentWorkSchedule(System.Guid employeeGroupID, bool isUseParentWorkSchedule, bool partOfCreateOperation) {
        base.Channel.SetUseEmployeeGroupParentWorkSchedule(employeeGroupID, isUseParentWorkSchedule, partOfCreateOperation);
    }
    
    public void AddWorkZonesToEmployee(System.Guid employeeID, System.Guid[] workZoneIDs, bool partOfCreateOperation) {
        base.Channel.AddWorkZonesToEmployee(employeeID, workZoneIDs, partOfCreateOperation);
    }
    
    public void AddWorkZonesToEmployeeGroup(System.Guid employeeGroupID, System.Guid[] workZoneIDs) {
        base.Channel.AddWorkZonesToEmployeeGroup(employeeGroupID, workZoneIDs);
    }
    
    public void RemoveWorkZoneFromEmployee(System.Guid employeeID, System.Guid[] workZoneIDs) {
        base.Channel.RemoveWorkZoneFromEmployee(employeeID, workZoneIDs);
    }
    
    public void RemoveWorkZoneFromEmployeeGroup(System.Guid employeeGroupID, System.Guid[] workZoneIDs) {
        base.Channel.RemoveWorkZoneFromEmployeeGroup(employeeGroupID, workZoneIDs);
    }
    
    public void SetUseEmployeeParentWorkZone(System.Guid employeeID, bool isUseParentWorkZone, bool partOfCreateOperation) {
        base.Channel.SetUseEmployeeParentWorkZone(employeeID, isUseParentWorkZone, partOfCreateOperation);
    }
    
    public void SetUseEmployeeGroupParentWorkZone(System.Guid employeeGroupID, bool isUseParentWorkZone, bool partOfCreateOperation) {
        base.Channel.SetUseEmployeeGroupParentWorkZone(employeeGroupID, isUseParentWorkZone, partOfCreateOperation);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.DayTypeSlimInfo AddDayType(SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.DayTypeSaveData data) {
        return base.Channel.AddDayType(data);
    }
    
    public void SaveWorkTimtable(System.Guid workScheduleID, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkTimetableSlimInfo[] data) {
        base.Channel.SaveWorkTimtable(workScheduleID, data);
    }
    
    public void SaveEmployeeTimtable(System.Guid employeeID, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkTimetableSlimInfo[] data, bool partOfCreateOperation) {
        base.Channel.SaveEmployeeTimtable(employeeID, data, partOfCreateOperation);
    }
    
    public void SaveDayType(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.DayTypeSaveData data) {
        base.Channel.SaveDayType(id, data);
    }
    
    public void RemoveDayTypes(System.Guid[] ids) {
        base.Channel.RemoveDayTypes(ids);
    }
    
    public void DeleteWorkTimetable(System.Guid workScheduleId, System.DateTime beginDateTime) {
        base.Channel.DeleteWorkTimetable(workScheduleId, beginDateTime);
    }
    
    public void DeleteEmployeeTimetable(System.Guid employeeId, System.DateTime[] dates, bool partOfCreateOperation) {
        base.Channel.DeleteEmployeeTimetable(employeeId, dates, partOfCreateOperation);
    }
    
    public void UpdateWorkTimeTable(System.Guid workScheduleID, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkTimetableSlimInfo[] data, System.DateTime beginDate, System.DateTime endDate) {
        base.Channel.UpdateWorkTimeTable(workScheduleID, data, beginDate, endDate);
    }
    
    public void UpdateEmployeeTimeTable(System.Guid employeeID, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkTimetableSlimInfo[] data, System.DateTime beginDate, System.DateTime endDate) {
        base.Channel.UpdateEmployeeTimeTable(employeeID, data, beginDate, endDate);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkScheduleSlimInfo AddWorkSchedule(SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkScheduleSlimSaveData data) {
        return base.Channel.AddWorkSchedule(data);
    }
    
    public void SaveWorkSchedule(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkScheduleSlimSaveData data) {
        base.Channel.SaveWorkSchedule(id, data);
    }
    
    public void RemoveWorkSchedules(System.Guid[] ids) {
        base.Channel.RemoveWorkSchedules(ids);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZoneSlimInfo AddWorkZone(SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZoneSlimSaveData data) {
        return base.Channel.AddWorkZone(data);
    }
    
    public void RemoveWorkZones(System.Guid[] ids) {
        base.Channel.RemoveWorkZones(ids);
    }
    
    public void SaveWorkZone(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZoneSlimSaveData data) {
        base.Channel.SaveWorkZone(id, data);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZonesAccessPointSlimInfo AddWorkZonesAccessPoint(System.Guid workZoneId, System.Guid acsAccessPointDriverId, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZonesAccessPointSaveData data) {
        return base.Channel.AddWorkZonesAccessPoint(workZoneId, acsAccessPointDriverId, data);
    }
    
    public void SaveWorkZonesAccessPoint(System.Guid accessPointId, SyteLin.RusGuard.DAL.Entities.Entity.TimeTracking.WorkZonesAccessPointSaveData data) {
        base.Channel.SaveWorkZonesAccessPoint(accessPointId, data);
    }
    
    public void RemoveWorkZonesAccessPoint(System.Guid id) {
        base.Channel.RemoveWorkZonesAccessPoint(id);
    }
    
    public void RemoveMELREMEX_IIDKs(System.Guid[] ids) {
        base.Channel.RemoveMELREMEX_IIDKs(ids);
    }
    
    public void RemoveMELREMEX_Drivers(int[] ids) {
        base.Channel.RemoveMELREMEX_Drivers(ids);
    }
    
    public void Save_MELREMEX_IIDK(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_IIDK_SaveData data) {
        base.Channel.Save_MELREMEX_IIDK(id, data);
    }
    
    public void Save_MELREMEX_Driver(int id, SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_Driver_SaveData data) {
        base.Channel.Save_MELREMEX_Driver(id, data);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_IIDK_SlimInfo Add_MELREMEX_IIDK(SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_IIDK_SaveData data) {
        return base.Channel.Add_MELREMEX_IIDK(data);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_Driver_SlimInfo Add_MELREMEX_Driver(SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_Driver_SaveData data) {
        return base.Channel.Add_MELREMEX_Driver(data);
    }
    
    public void UpdateSecurOSConfiguration(System.Guid iidkId) {
        base.Channel.UpdateSecurOSConfiguration(iidkId);
    }
    
    public void Add_MELREMEX_DriverEventPlayback(SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_DriverEventPlaybackSaveData data) {
        base.Channel.Add_MELREMEX_DriverEventPlayback(data);
    }
    
    public void Remove_MELREMEX_DriverEventPlayback(SyteLin.RusGuard.DAL.Entities.Entity.MELREMEX.MELREMEX_DriverEventPlaybackSlimInfo data) {
        base.Channel.Remove_MELREMEX_DriverEventPlayback(data);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Driver.Ivideon.IvideonCameraCollectionResult LoadServerConfiguration(System.Guid deviceServerId, string serverName, string password) {
        return base.Channel.LoadServerConfiguration(deviceServerId, serverName, password);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Driver.Ivideon.IvideonRemoteServerCollectionResult LoadPersonalCabinetConfiguration(System.Guid deviceServerId, string login, string password) {
        return base.Channel.LoadPersonalCabinetConfiguration(deviceServerId, login, password);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.FindConvertersResult FindUsbCanConverters(System.Guid deviceServerId) {
        return base.Channel.FindUsbCanConverters(deviceServerId);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.LanCanConverter[] BroadcastFindLanConverters(System.Guid deviceServerId) {
        return base.Channel.BroadcastFindLanConverters(deviceServerId);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.LanCanConverter FindLanConverter(System.Guid deviceServerId, System.Net.IPAddress address) {
        return base.Channel.FindLanConverter(deviceServerId, address);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.FindControllersResult FindCanControllersViaCanConverter(System.Guid deviceServerId, SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.CanConverterAddress[] converters) {
        return base.Channel.FindCanControllersViaCanConverter(deviceServerId, converters);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.SetDevicesAddressBySidResult SetDevicesAddressBySidViaCanConverter(System.Guid deviceServerId, SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.CanDeviceNetConfig[] devices) {
        return base.Channel.SetDevicesAddressBySidViaCanConverter(deviceServerId, devices);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.GetControllerConfigurationsResult GetControllerConfigurationsViaCanConverter(System.Guid deviceServerId, SyteLin.RusGuard.DAL.Entities.Driver.CanDriversViaUsbConverter.CanDeviceNetConfig[] devices) {
        return base.Channel.GetControllerConfigurationsViaCanConverter(deviceServerId, devices);
    }
    
    public System.Guid[] AddNestedCell(System.Guid parentCellId, SyteLin.RusGuard.DAL.Entities.Entity.ScreenLayout.ScreenCellSaveData[] saveData) {
        return base.Channel.AddNestedCell(parentCellId, saveData);
    }
    
    public void SaveCell(SyteLin.RusGuard.DAL.Entities.Entity.ScreenLayout.ScreenCellInfo[] saveData) {
        base.Channel.SaveCell(saveData);
    }
    
    public void RemoveCell(System.Guid[] cellIds) {
        base.Channel.RemoveCell(cellIds);
    }
    
    public void SaveScreen(System.Guid screenId, SyteLin.RusGuard.DAL.Entities.Entity.ScreenLayout.ScreenLayoutSaveData saveData) {
        base.Channel.SaveScreen(screenId, saveData);
    }
    
    public void SetScreenCellContentToNone(System.Guid cellId) {
        base.Channel.SetScreenCellContentToNone(cellId);
    }
    
    public void SetScreenCellContentToPhotoIdentification(System.Guid cellId, SyteLin.RusGuard.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification.CellContentFotoIdentificationSaveData data) {
        base.Channel.SetScreenCellContentToPhotoIdentification(cellId, data);
    }
    
    public void SetScreenCellContentToCamera(System.Guid cellId, SyteLin.RusGuard.DAL.Entities.Entity.ScreenLayout.CellContent.Camera.CellContentCameraSaveData data) {
        base.Channel.SetScreenCellContentToCamera(cellId, data);
    }
    
    public System.Guid AddEmailAddress(SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailAddressOwner owner, System.Guid ownerId, SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailAddressSaveData data, bool partOfCreateOperation) {
        return base.Channel.AddEmailAddress(owner, ownerId, data, partOfCreateOperation);
    }
    
    public void SaveEmailAddress(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailAddressSaveData data, bool partOfCreateOperation) {
        base.Channel.SaveEmailAddress(id, data, partOfCreateOperation);
    }
    
    public void RemoveEmailAddress(System.Guid[] ids, bool partOfCreateOperation) {
        base.Channel.RemoveEmailAddress(ids, partOfCreateOperation);
    }
    
    public System.Guid AddPhoneNumber(SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.PhoneNumberOwner owner, System.Guid ownerId, SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.PhoneNumberSaveData data, bool partOfCreateOperation) {
        return base.Channel.AddPhoneNumber(owner, ownerId, data, partOfCreateOperation);
    }
    
    public void SavePhoneNumber(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.PhoneNumberSaveData data, bool partOfCreateOperation) {
        base.Channel.SavePhoneNumber(id, data, partOfCreateOperation);
    }
    
    public void RemovePhoneNumbers(System.Guid[] ids, bool partOfCreateOperation) {
        base.Channel.RemovePhoneNumbers(ids, partOfCreateOperation);
    }
    
    public System.Guid AddEmailDistributionAddress(SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailDistributionAddressSaveData data) {
        return base.Channel.AddEmailDistributionAddress(data);
    }
    
    public void SaveEmailDistributionAddress(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ContactInformation.EmailDistributionAddressSaveData data) {
        base.Channel.SaveEmailDistributionAddress(id, data);
    }
    
    public void RemoveEmailDistributionAddresses(System.Guid[] ids) {
        base.Channel.RemoveEmailDistributionAddresses(ids);
    }
    
    public System.Guid AddTag(SyteLin.RusGuard.DAL.Entities.Entity.Tag.TagSaveData data) {
        return base.Channel.AddTag(data);
    }
    
    public void SaveTag(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.Tag.TagSaveData data) {
        base.Channel.SaveTag(id, data);
    }
    
    public void RemoveTag(System.Guid id) {
        base.Channel.RemoveTag(id);
    }
    
    public System.Guid AddReaction(SyteLin.RusGuard.DAL.Entities.Entity.Reaction.ReactionSaveData data) {
        return base.Channel.AddReaction(data);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.Tag.TagFullInfo[] GetTagsByClaim(string claim) {
        return base.Channel.GetTagsByClaim(claim);
    }
    
    public void SetVariable(SyteLin.RusGuard.DAL.Entities.Entity.VariableInfo data) {
        base.Channel.SetVariable(data);
    }
    
    public System.Guid AddNetwork(System.Guid networkId, string gatewayUrl) {
        return base.Channel.AddNetwork(networkId, gatewayUrl);
    }
    
    public void RemoveNetwork(System.Guid networkId) {
        base.Channel.RemoveNetwork(networkId);
    }
    
    public System.Guid AddLocalServer(SyteLin.RusGuard.DAL.Entities.Entity.ServerType serverType, string url) {
        return base.Channel.AddLocalServer(serverType, url);
    }
    
    public System.Guid AddServer(System.Guid networkId, SyteLin.RusGuard.DAL.Entities.Entity.ServerType serverType, string url) {
        return base.Channel.AddServer(networkId, serverType, url);
    }
    
    public void RemoveServer(System.Guid serverId) {
        base.Channel.RemoveServer(serverId);
    }
    
    public System.Guid AddRootDriverProps(System.Guid serverId, string driverType, SyteLin.RusGuard.Net.Services.Entities.LPropertyValue[] properties) {
        return base.Channel.AddRootDriverProps(serverId, driverType, properties);
    }
    
    public System.Guid AddDriverProps(System.Guid parentId, string parentPropertyName, string driverType, SyteLin.RusGuard.Net.Services.Entities.LPropertyValue[] properties) {
        return base.Channel.AddDriverProps(parentId, parentPropertyName, driverType, properties);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.LDriverFullInfo RemoveDriver(System.Guid driverId) {
        return base.Channel.RemoveDriver(driverId);
    }
    
    public void AddNetworkToSubnetworkLink(System.Guid parentId, System.Guid childId) {
        base.Channel.AddNetworkToSubnetworkLink(parentId, childId);
    }
    
    public void RemoveNetworkToSubnetworkLink(System.Guid parentId, System.Guid childId) {
        base.Channel.RemoveNetworkToSubnetworkLink(parentId, childId);
    }
    
    public void SetProperty(SyteLin.RusGuard.DAL.Entities.Entity.ResourceType resourceType, System.Guid resourceId, string propertyName, string propertyValue) {
        base.Channel.SetProperty(resourceType, resourceId, propertyName, propertyValue);
    }
    
    public void SetPropertyValues(SyteLin.RusGuard.Net.Services.Entities.LResourcePropertyValues[] resources) {
        base.Channel.SetPropertyValues(resources);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.Security.LUser AddUser(string login, string passsword, string fullName, string description) {
        return base.Channel.AddUser(login, passsword, fullName, description);
    }
    
    public void SaveUser(System.Guid id, string login, string password, string fullName, string description, bool changePasswordRequired) {
        base.Channel.SaveUser(id, login, password, fullName, description, changePasswordRequired);
    }
    
    public void RemoveUser(System.Guid id) {
        base.Channel.RemoveUser(id);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.Security.LUserGroup AddUserGroup(string name, string description) {
        return base.Channel.AddUserGroup(name, description);
    }
    
    public void SaveUserGroup(System.Guid id, string name, string description) {
        base.Channel.SaveUserGroup(id, name, description);
    }
    
    public void RemoveUserGroup(System.Guid id) {
        base.Channel.RemoveUserGroup(id);
    }
    
    public void AddUsersToUserGroup(System.Guid userGroupID, System.Guid[] userIDs) {
        base.Channel.AddUsersToUserGroup(userGroupID, userIDs);
    }
    
    public void RemoveUsersFromUserGroup(System.Guid userGroupID, System.Guid[] userIDs) {
        base.Channel.RemoveUsersFromUserGroup(userGroupID, userIDs);
    }
    
    public void AddUserGroupsToUser(System.Guid userID, System.Guid[] userGroupIDs) {
        base.Channel.AddUserGroupsToUser(userID, userGroupIDs);
    }
    
    public void RemoveUserGroupsFromUser(System.Guid userID, System.Guid[] userGroupIDs) {
        base.Channel.RemoveUserGroupsFromUser(userID, userGroupIDs);
    }
    
    public System.Guid AddClaim(System.Guid userGroupId, SyteLin.RusGuard.DAL.Entities.Entity.Security.ClaimSaveData data) {
        return base.Channel.AddClaim(userGroupId, data);
    }
    
    public void RemoveClaim(System.Guid claimId) {
        base.Channel.RemoveClaim(claimId);
    }
    
    public void RemoveAcsSchedule(System.Guid id) {
        base.Channel.RemoveAcsSchedule(id);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsDaySchedule AddAcsDaySchedule(string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals dayIntervals) {
        return base.Channel.AddAcsDaySchedule(name, comment, dayIntervals);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsDaySchedule AddAcsDayScheduleForOwner(string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals dayIntervals, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsScheduleOwnerType owner) {
        return base.Channel.AddAcsDayScheduleForOwner(name, comment, dayIntervals, owner);
    }
    
    public void SaveAcsDaySchedule(System.Guid id, string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals dayIntervals) {
        base.Channel.SaveAcsDaySchedule(id, name, comment, dayIntervals);
    }
    
    public void SaveAcsDayScheduleForOwner(System.Guid id, string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals dayIntervals, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsScheduleOwnerType owner) {
        base.Channel.SaveAcsDayScheduleForOwner(id, name, comment, dayIntervals, owner);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsMultiDaySchedule AddAcsMultiDaySchedule(string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals[] dayIntervals) {
        return base.Channel.AddAcsMultiDaySchedule(name, comment, dayIntervals);
    }
    
    public void SaveAcsMultiDaySchedule(System.Guid id, string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.RGDayIntervals[] dayIntervals) {
        base.Channel.SaveAcsMultiDaySchedule(id, name, comment, dayIntervals);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsWeekScheduleFull AddAcsWeekSchedule(string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsWeekSlim[] weeks) {
        return base.Channel.AddAcsWeekSchedule(name, comment, weeks);
    }
    
    public void SaveAcsWeekSchedule(System.Guid id, string name, string comment, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsWeekSlim[] weeks) {
        base.Channel.SaveAcsWeekSchedule(id, name, comment, weeks);
    }
    
    public void RemoveAcsDay(System.Guid id) {
        base.Channel.RemoveAcsDay(id);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsCustomDay AddAcsCustomDay(string name, System.DateTime date, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsCustomizableDayType dayType) {
        return base.Channel.AddAcsCustomDay(name, date, dayType);
    }
    
    public void SaveAcsCustomDay(System.Guid id, string name, System.DateTime date, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsCustomizableDayType dayType) {
        base.Channel.SaveAcsCustomDay(id, name, date, dayType);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsWorkDayWithTransfer AddAcsWorkDayWithTransfer(string name, System.DateTime date, System.DateTime transferedDate) {
        return base.Channel.AddAcsWorkDayWithTransfer(name, date, transferedDate);
    }
    
    public void SaveAcsWorkDayWithTransfer(System.Guid id, string name, System.DateTime date, System.DateTime transferedDate) {
        base.Channel.SaveAcsWorkDayWithTransfer(id, name, date, transferedDate);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.LEmployeePositionInfo AddEmployeePosition(string name, string description) {
        return base.Channel.AddEmployeePosition(name, description);
    }
    
    public void SaveEmployeePosition(System.Guid id, string name, string description) {
        base.Channel.SaveEmployeePosition(id, name, description);
    }
    
    public void RemoveEmployeePosition(System.Guid id) {
        base.Channel.RemoveEmployeePosition(id);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeGroup AddAcsEmployeeGroup(System.Nullable<System.Guid> parentId, string name, string comment, System.Guid[] tagIDs) {
        return base.Channel.AddAcsEmployeeGroup(parentId, name, comment, tagIDs);
    }
    
    public void SaveAcsEmployeeGroup(System.Guid id, string name, string comment, System.Guid[] tagIDs) {
        base.Channel.SaveAcsEmployeeGroup(id, name, comment, tagIDs);
    }
    
    public void RemoveAcsEmployeeGroup(System.Guid id) {
        base.Channel.RemoveAcsEmployeeGroup(id);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSlim AddAcsEmployee(System.Guid employeeGroupID, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSaveData data) {
        return base.Channel.AddAcsEmployee(employeeGroupID, data);
    }
    
    public void MoveEmployeesToGroup(System.Guid groupId, System.Guid[] employeesIDs) {
        base.Channel.MoveEmployeesToGroup(groupId, employeesIDs);
    }
    
    public void SaveAcsEmployee(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSaveData data) {
        base.Channel.SaveAcsEmployee(id, data);
    }
    
    public void SaveAcsEmployeesDocuments(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeDocumentsSaveData data, bool partOfCreateOperation) {
        base.Channel.SaveAcsEmployeesDocuments(id, data, partOfCreateOperation);
    }
    
    public void LockAcsEmployee(System.Guid[] ids, bool isLocked) {
        base.Channel.LockAcsEmployee(ids, isLocked);
    }
    
    public void RemoveAcsEmployee(System.Guid id) {
        base.Channel.RemoveAcsEmployee(id);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSchedule AddEmployeeSchedule(System.Guid employeeId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeScheduleSaveData saveData, bool partOfCreateOperation) {
        return base.Channel.AddEmployeeSchedule(employeeId, saveData, partOfCreateOperation);
    }
    
    public void SaveEmployeeSchedule(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.AcsEmployeeScheduleSaveData data, bool partOfCreateOperation) {
        base.Channel.SaveEmployeeSchedule(id, data, partOfCreateOperation);
    }
    
    public void RemoveEmployeeSchedule(System.Guid[] ids, bool partOfCreateOperation) {
        base.Channel.RemoveEmployeeSchedule(ids, partOfCreateOperation);
    }
    
    public void SetAcsEmployeePhoto(System.Guid employeeId, int photoNumber, byte[] data, bool partOfCreateOperation) {
        base.Channel.SetAcsEmployeePhoto(employeeId, photoNumber, data, partOfCreateOperation);
    }
    
    public void SetAcsEmployeePhotoByType(System.Guid employeeId, int photoNumber, byte[] data, SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees.EmployeeImageType imageType, bool partOfCreateOperation) {
        base.Channel.SetAcsEmployeePhotoByType(employeeId, photoNumber, data, imageType, partOfCreateOperation);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AcsKeys.AcsKeyInfo AssignAcsKeyForEmployee(System.Guid employeeId, int indexNumber, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AcsKeys.AcsKeySaveData keyData, bool partOfCreateOperation) {
        return base.Channel.AssignAcsKeyForEmployee(employeeId, indexNumber, keyData, partOfCreateOperation);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AcsKeys.AcsKeyInfo ForceAssignAcsKeyForEmployee(System.Guid employeeId, int indexNumber, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AcsKeys.AcsKeySaveData keyData, bool partOfCreateOperation) {
        return base.Channel.ForceAssignAcsKeyForEmployee(employeeId, indexNumber, keyData, partOfCreateOperation);
    }
    
    public void SetStatusOfAcsKeyAsLost(long keyNumber, int indexNumber, System.Guid employeeID, bool partOfCreateOperation) {
        base.Channel.SetStatusOfAcsKeyAsLost(keyNumber, indexNumber, employeeID, partOfCreateOperation);
    }
    
    public void SetAdditionalDateTimeValue(System.Guid ownerId, System.Guid fieldId, System.Nullable<System.DateTime> value, bool partOfCreateOperation) {
        base.Channel.SetAdditionalDateTimeValue(ownerId, fieldId, value, partOfCreateOperation);
    }
    
    public void SetAdditionalIntValue(System.Guid ownerId, System.Guid fieldId, System.Nullable<int> value, bool partOfCreateOperation) {
        base.Channel.SetAdditionalIntValue(ownerId, fieldId, value, partOfCreateOperation);
    }
    
    public void SetAdditionalDoubleValue(System.Guid ownerId, System.Guid fieldId, System.Nullable<double> value, bool partOfCreateOperation) {
        base.Channel.SetAdditionalDoubleValue(ownerId, fieldId, value, partOfCreateOperation);
    }
    
    public void SetAdditionalStringValue(System.Guid ownerId, System.Guid fieldId, string value, bool partOfCreateOperation) {
        base.Channel.SetAdditionalStringValue(ownerId, fieldId, value, partOfCreateOperation);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccessLevelSlimInfo AddAcsAccessLevel(SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccessLevelSaveData data, System.Guid[] tagIDs) {
        return base.Channel.AddAcsAccessLevel(data, tagIDs);
    }
    
    public void SaveAcsAccessLevel(System.Guid id, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccessLevelSaveData data, System.Guid[] tagIDs) {
        base.Channel.SaveAcsAccessLevel(id, data, tagIDs);
    }
    
    public void RemoveAcsAccessLevel(System.Guid id, System.Guid[] accessPointIds) {
        base.Channel.RemoveAcsAccessLevel(id, accessPointIds);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSlimInfo AddAcsAccessPoint(System.Guid acsAccessLevelId, System.Guid acsAccessPointDriverId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSaveData data) {
        return base.Channel.AddAcsAccessPoint(acsAccessLevelId, acsAccessPointDriverId, data);
    }
    
    public void SaveAcsAccessPoint(System.Guid accessPointId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSaveData data) {
        base.Channel.SaveAcsAccessPoint(accessPointId, data);
    }
    
    public void RemoveAcsAccessPoint(System.Guid id) {
        base.Channel.RemoveAcsAccessPoint(id);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSlimInfo ReplaceAccessPointDriver(System.Guid accessPointId, System.Guid acsAccessLevelId, System.Guid oldAcsAccessPointDriverId, System.Guid acsAccessPointDriverId, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.AcsAccessPointSaveData data) {
        return base.Channel.ReplaceAccessPointDriver(accessPointId, acsAccessLevelId, oldAcsAccessPointDriverId, acsAccessPointDriverId, data);
    }
    
    public void AddAccessLevelsToEmployeeWithPeriod(System.Guid employeeID, System.Tuple<System.Guid, System.Nullable<System.DateTime>>[] accessLevelInfo, bool partOfCreateOperation) {
        base.Channel.AddAccessLevelsToEmployeeWithPeriod(employeeID, accessLevelInfo, partOfCreateOperation);
    }
    
    public void AddAccessLevelsToEmployeeGroupWithPeriod(System.Guid employeeGroupID, System.Tuple<System.Guid, System.Nullable<System.DateTime>>[] accessLevelInfo) {
        base.Channel.AddAccessLevelsToEmployeeGroupWithPeriod(employeeGroupID, accessLevelInfo);
    }
    
    public void AddAccessLevelsToEmployee(System.Guid employeeID, System.Guid[] accessLevelIDs) {
        base.Channel.AddAccessLevelsToEmployee(employeeID, accessLevelIDs);
    }
    
    public void AddAccessLevelsToEmployeeGroup(System.Guid employeeGroupID, System.Guid[] accessLevelIDs) {
        base.Channel.AddAccessLevelsToEmployeeGroup(employeeGroupID, accessLevelIDs);
    }
    
    public void RemoveAccessLevelFromEmployee(System.Guid employeeID, System.Guid[] accessLevelIDs) {
        base.Channel.RemoveAccessLevelFromEmployee(employeeID, accessLevelIDs);
    }
    
    public void RemoveAccessLevelFromEmployeeGroup(System.Guid employeeGroupID, System.Guid[] accessLevelIDs) {
        base.Channel.RemoveAccessLevelFromEmployeeGroup(employeeGroupID, accessLevelIDs);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.LAccessLevelsData GetAccessLevelsByEmployeeID(System.Guid employeeID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelsOwner accessLevelsOwner) {
        return base.Channel.GetAccessLevelsByEmployeeID(employeeID, pageNumber, pageSize, sortedColumn, sortOrder, accessLevelsOwner);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccessLevelSimpleInfo[] GetAccessLevelsByDriverID(System.Guid driverID) {
        return base.Channel.GetAccessLevelsByDriverID(driverID);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.LAccessLevelsData GetAccessLevelsByEmployeeGroupID(System.Guid employeeGroupID, int pageNumber, int pageSize, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelSortedColumn sortedColumn, SyteLin.RusGuard.DAL.Entities.Entity.SortOrder sortOrder, SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AccessLevelsOwner accessLevelsOwner) {
        return base.Channel.GetAccessLevelsByEmployeeGroupID(employeeGroupID, pageNumber, pageSize, sortedColumn, sortOrder, accessLevelsOwner);
    }
    
    public void SetUseEmployeeParentAccessLevel(System.Guid employeeID, bool isUseParentAccessLevel, bool partOfCreateOperation) {
        base.Channel.SetUseEmployeeParentAccessLevel(employeeID, isUseParentAccessLevel, partOfCreateOperation);
    }
    
    public void SetUseEmployeeGroupParentAccessLevel(System.Guid employeeGroupID, bool isUseParentAccessLevel, bool partOfCreateOperation) {
        base.Channel.SetUseEmployeeGroupParentAccessLevel(employeeGroupID, isUseParentAccessLevel, partOfCreateOperation);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.StorageState.LChangedKeys GetKeysChanges(System.Guid idDriver) {
        return base.Channel.GetKeysChanges(idDriver);
    }
    
    public void ProcessSyncDriver(System.Guid processDriverID, System.Guid connectionId, System.Guid[] driverIDs) {
        base.Channel.ProcessSyncDriver(processDriverID, connectionId, driverIDs);
    }
    
    public SyteLin.RusGuard.DAL.Entities.Entity.StorageState.LChangedCustomizableDays GetCustomizableDaysChanges(System.Guid driverID) {
        return base.Channel.GetCustomizableDaysChanges(driverID);
    }
}
#pragma warning restore 1591
