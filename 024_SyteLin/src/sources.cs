[System.Runtime.Serialization.DataContractAttribute(Name="LOperationResult", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity" +
    "")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class OperationResultContract : System.Runtime.Serialization.IExtensibleDataObject {
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    private System.Guid operationIdField;
    private string messageField;
    private string reasonField;
    private string detailsField;
    private SyteLin.RusGuard.DAL.Entities.Driver.OperationType operationField;
    private System.Guid resourceIdField;
    private SyteLin.RusGuard.DAL.Entities.Entity.ResourceType resourceKindField;
    private SyteLin.RusGuard.DAL.Entities.Driver.OperationResultType outcomeField;
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return extensionDataField;
        }
        set {
            extensionDataField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Guid OperationId {
        get {
            return operationIdField;
        }
        set {
            operationIdField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Message {
        get {
            return messageField;
        }
        set {
            messageField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Reason {
        get {
            return reasonField;
        }
        set {
            reasonField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Details {
        get {
            return detailsField;
        }
        set {
            detailsField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public SyteLin.RusGuard.DAL.Entities.Driver.OperationType Operation {
        get {
            return operationField;
        }
        set {
            operationField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Guid ResourceId {
        get {
            return resourceIdField;
        }
        set {
            resourceIdField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public SyteLin.RusGuard.DAL.Entities.Entity.ResourceType ResourceKind {
        get {
            return resourceKindField;
        }
        set {
            resourceKindField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public SyteLin.RusGuard.DAL.Entities.Driver.OperationResultType Outcome {
        get {
            return outcomeField;
        }
        set {
            outcomeField = value;
        }
    }
}

[System.Runtime.Serialization.DataContractAttribute(Name="LResourceProperty", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity" +
    "")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class ResourceProperty : System.Runtime.Serialization.IExtensibleDataObject {
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    private System.DateTime timestampField;
    private string propertyNameField;
    private System.Guid resourceIdField;
    private SyteLin.RusGuard.DAL.Entities.Entity.ResourceType resourceKindField;
    private string valueField;
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return extensionDataField;
        }
        set {
            extensionDataField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime Timestamp {
        get {
            return timestampField;
        }
        set {
            timestampField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string PropertyName {
        get {
            return propertyNameField;
        }
        set {
            propertyNameField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Guid ResourceId {
        get {
            return resourceIdField;
        }
        set {
            resourceIdField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public SyteLin.RusGuard.DAL.Entities.Entity.ResourceType ResourceKind {
        get {
            return resourceKindField;
        }
        set {
            resourceKindField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Value {
        get {
            return valueField;
        }
        set {
            valueField = value;
        }
    }
}

[System.Runtime.Serialization.DataContractAttribute(Name="LResourceInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity" +
    "")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class ResourceInfo : System.Runtime.Serialization.IExtensibleDataObject {
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    private System.Guid idField;
    private SyteLin.RusGuard.DAL.Entities.Entity.ResourceType resourceKindField;
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return extensionDataField;
        }
        set {
            extensionDataField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Guid Id {
        get {
            return idField;
        }
        set {
            idField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public SyteLin.RusGuard.DAL.Entities.Entity.ResourceType ResourceKind {
        get {
            return resourceKindField;
        }
        set {
            resourceKindField = value;
        }
    }
}

[System.Runtime.Serialization.DataContractAttribute(Name="LServerAdded", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity" +
    "")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class ServerAddedMessage : System.Runtime.Serialization.IExtensibleDataObject {
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    private ServerInfo serverInfoField;
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return extensionDataField;
        }
        set {
            extensionDataField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public ServerInfo ServerInfo {
        get {
            return serverInfoField;
        }
        set {
            serverInfoField = value;
        }
    }
}

[System.Runtime.Serialization.DataContractAttribute(Name="TimeOfDay", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity" +
    "")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public struct TimeOfDay : System.Runtime.Serialization.IExtensibleDataObject {
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    private int hoursField;
    private int minutesField;
    private int secondsField;
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return extensionDataField;
        }
        set {
            extensionDataField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
    public int Hours {
        get {
            return hoursField;
        }
        set {
            hoursField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
    public int Minutes {
        get {
            return minutesField;
        }
        set {
            minutesField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
    public int Seconds {
        get {
            return secondsField;
        }
        set {
            secondsField = value;
        }
    }
}

[System.Runtime.Serialization.DataContractAttribute(Name="LChangedKeys", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity" +
    ".StorageState")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class KeyChangeSet : System.Runtime.Serialization.IExtensibleDataObject {
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    private KeyInfo[] keysField;
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return extensionDataField;
        }
        set {
            extensionDataField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public KeyInfo[] Keys {
        get {
            return keysField;
        }
        set {
            keysField = value;
        }
    }
}

[System.Runtime.Serialization.DataContractAttribute(Name="LKeyInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity" +
    ".StorageState")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class KeyInfo : StateBase {
    private System.Guid keyIdField;
    private DriverSettings settingsField;
    private System.Nullable<System.DateTime> validFromField;
    private int indexField;
    private long numberField;
    private System.Nullable<long> lowerBoundField;
    private System.Nullable<long> upperBoundField;
    private System.Nullable<System.DateTime> validUntilField;
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Guid KeyId {
        get {
            return keyIdField;
        }
        set {
            keyIdField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public DriverSettings Settings {
        get {
            return settingsField;
        }
        set {
            settingsField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<System.DateTime> ValidFrom {
        get {
            return validFromField;
        }
        set {
            validFromField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public int Index {
        get {
            return indexField;
        }
        set {
            indexField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public long Number {
        get {
            return numberField;
        }
        set {
            numberField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<long> LowerBound {
        get {
            return lowerBoundField;
        }
        set {
            lowerBoundField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<long> UpperBound {
        get {
            return upperBoundField;
        }
        set {
            upperBoundField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<System.DateTime> ValidUntil {
        get {
            return validUntilField;
        }
        set {
            validUntilField = value;
        }
    }
}

[System.Runtime.Serialization.DataContractAttribute(Name="LStateBase", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity" +
    ".StorageState")]
[System.Runtime.Serialization.KnownTypeAttribute(typeof(KeyInfo))]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class StateBase : System.Runtime.Serialization.IExtensibleDataObject {
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    private SyteLin.RusGuard.DAL.Entities.Entity.StorageState.StorageStateEnum stateField;
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData2 {
        get {
            return extensionDataField;
        }
        set {
            extensionDataField = value;
        }
    }
    System.Runtime.Serialization.ExtensionDataObject System.Runtime.Serialization.IExtensibleDataObject.ExtensionData {
        get {
            return ExtensionData2;
        }
        set {
            ExtensionData2 = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public SyteLin.RusGuard.DAL.Entities.Entity.StorageState.StorageStateEnum State {
        get {
            return stateField;
        }
        set {
            stateField = value;
        }
    }
}

[System.Runtime.Serialization.DataContractAttribute(Name="DriverSettings", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity" +
    ".StorageState")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class DriverSettings : System.Runtime.Serialization.IExtensibleDataObject {
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    private System.Nullable<bool> isActiveField;
    private DaySchedule rulesField;
    private System.Nullable<bool> requiresPinField;
    private System.Nullable<bool> isRestrictedField;
    private System.Nullable<bool> isLockedField;
    private System.Nullable<bool> logsEventsField;
    private MultiDaySchedule scheduleField;
    private SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.PassageByRuleOfTwoPersonsMode passageModeField;
    private SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsScheduleType scheduleTypeField;
    private System.Nullable<bool> requiresEscortField;
    private WeekScheduleFull weekScheduleField;
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return extensionDataField;
        }
        set {
            extensionDataField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<bool> IsActive {
        get {
            return isActiveField;
        }
        set {
            isActiveField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public DaySchedule Rules {
        get {
            return rulesField;
        }
        set {
            rulesField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<bool> RequiresPin {
        get {
            return requiresPinField;
        }
        set {
            requiresPinField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<bool> IsRestricted {
        get {
            return isRestrictedField;
        }
        set {
            isRestrictedField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<bool> IsLocked {
        get {
            return isLockedField;
        }
        set {
            isLockedField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<bool> LogsEvents {
        get {
            return logsEventsField;
        }
        set {
            logsEventsField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public MultiDaySchedule Schedule {
        get {
            return scheduleField;
        }
        set {
            scheduleField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.AccessLevels.AcsAccesPoints.PassageByRuleOfTwoPersonsMode PassageMode {
        get {
            return passageModeField;
        }
        set {
            passageModeField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsScheduleType ScheduleType {
        get {
            return scheduleTypeField;
        }
        set {
            scheduleTypeField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<bool> RequiresEscort {
        get {
            return requiresEscortField;
        }
        set {
            requiresEscortField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public WeekScheduleFull WeekSchedule {
        get {
            return weekScheduleField;
        }
        set {
            weekScheduleField = value;
        }
    }
}

[System.Runtime.Serialization.DataContractAttribute(Name="LChangedCustomizableDays", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity" +
    ".StorageState")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class ChangedCustomizableDays : System.Runtime.Serialization.IExtensibleDataObject {
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    private DriverCustomizableDays[] driversField;
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return extensionDataField;
        }
        set {
            extensionDataField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public DriverCustomizableDays[] Drivers {
        get {
            return driversField;
        }
        set {
            driversField = value;
        }
    }
}

[System.Runtime.Serialization.DataContractAttribute(Name="LDriversCustomizableDays", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity" +
    ".StorageState")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class DriverCustomizableDays : System.Runtime.Serialization.IExtensibleDataObject {
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    private CustomizableDayInfo[] daysField;
    private System.Guid driverIdField;
    private int idField;
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return extensionDataField;
        }
        set {
            extensionDataField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public CustomizableDayInfo[] Days {
        get {
            return daysField;
        }
        set {
            daysField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Guid DriverId {
        get {
            return driverIdField;
        }
        set {
            driverIdField = value;
        }
    }
    [System.Runtime.Serialization.DataMemberAttribute()]
    public int Id {
        get {
            return idField;
        }
        set {
            idField = value;
        }
    }
}
