using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;

[DebuggerStepThrough()]
[GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[DataContractAttribute(Name="AcsEmployeeFull", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees")]
public class EmployeeFull : EmployeeFullBase {
    
    private System.DateTime BirthDateField;
    
    private System.Guid IdField;
    
    private System.Guid CardIdField;
    
    private bool IsVerifiedField;
    
    private System.DateTime ModifiedDateField;
    
    private EmployeePositionInfo PositionField;
    
    [DataMemberAttribute()]
    public System.DateTime BirthDate {
        get {
            return this.BirthDateField;
        }
        set {
            this.BirthDateField = value;
        }
    }
    
    [DataMemberAttribute()]
    public System.Guid Id {
        get {
            return this.IdField;
        }
        set {
            this.IdField = value;
        }
    }
    
    [DataMemberAttribute()]
    public System.Guid CardId {
        get {
            return this.CardIdField;
        }
        set {
            this.CardIdField = value;
        }
    }
    
    [DataMemberAttribute()]
    public bool IsVerified {
        get {
            return this.IsVerifiedField;
        }
        set {
            this.IsVerifiedField = value;
        }
    }
    
    [DataMemberAttribute()]
    public System.DateTime ModifiedDate {
        get {
            return this.ModifiedDateField;
        }
        set {
            this.ModifiedDateField = value;
        }
    }
    
    [DataMemberAttribute()]
    public EmployeePositionInfo Position {
        get {
            return this.PositionField;
        }
        set {
            this.PositionField = value;
        }
    }

    public EmployeeFull() : base() {
    }
}

[GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[DebuggerStepThrough()]
[DataContractAttribute(Name="AcsEmployeeSaveData", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees")]
public class EmployeeSaveData : EmployeeFullBase {
    
    private System.Nullable<System.Guid> SyncIdField;
    
    [DataMemberAttribute()]
    public System.Nullable<System.Guid> SyncId {
        get {
            return this.SyncIdField;
        }
        set {
            this.SyncIdField = value;
        }
    }
}

[DebuggerStepThrough()]
[GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[DataContractAttribute(Name="AcsEmployeeFullBase", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees")]
[KnownTypeAttribute(typeof(EmployeeFull))]
[KnownTypeAttribute(typeof(EmployeeSaveData))]
public class EmployeeFullBase : EmployeeBase {
    
    private string middleNameField;
    
    private System.Nullable<System.DateTime> expiryDateField;
    
    private bool isRetiredField;
    
    private System.Nullable<long> externalNumberField;
    
    private string emailField;
    
    private System.Nullable<long> internalNumberField;
    
    private string departmentField;
    
    private string titleField;
    
    private string cityField;
    
    private string phoneField;
    
    private string commentField;
    
    [DataMemberAttribute()]
    public string MiddleName {
        get {
            return this.middleNameField;
        }
        set {
            this.middleNameField = value;
        }
    }
    
    [DataMemberAttribute()]
    public System.Nullable<System.DateTime> ExpiryDate {
        get {
            return this.expiryDateField;
        }
        set {
            this.expiryDateField = value;
        }
    }
    
    [DataMemberAttribute()]
    public bool IsRetired {
        get {
            return this.isRetiredField;
        }
        set {
            this.isRetiredField = value;
        }
    }
    
    [DataMemberAttribute()]
    public System.Nullable<long> ExternalNumber {
        get {
            return this.externalNumberField;
        }
        set {
            this.externalNumberField = value;
        }
    }
    
    [DataMemberAttribute()]
    public string Email {
        get {
            return this.emailField;
        }
        set {
            this.emailField = value;
        }
    }
    
    [DataMemberAttribute()]
    public System.Nullable<long> InternalNumber {
        get {
            return this.internalNumberField;
        }
        set {
            this.internalNumberField = value;
        }
    }
    
    [DataMemberAttribute()]
    public string Department {
        get {
            return this.departmentField;
        }
        set {
            this.departmentField = value;
        }
    }
    
    [DataMemberAttribute()]
    public string Title {
        get {
            return this.titleField;
        }
        set {
            this.titleField = value;
        }
    }
    
    [DataMemberAttribute()]
    public string City {
        get {
            return this.cityField;
        }
        set {
            this.cityField = value;
        }
    }
    
    [DataMemberAttribute()]
    public string Phone {
        get {
            return this.phoneField;
        }
        set {
            this.phoneField = value;
        }
    }
    
    [DataMemberAttribute()]
    public string Comment {
        get {
            return this.commentField;
        }
        set {
            this.commentField = value;
        }
    }
}

[DebuggerStepThrough()]
[GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[DataContractAttribute(Name="AcsEmployeeSlim", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees")]
public class EmployeeSlim : EmployeeBase {
    
    private AcsAccessLevelSlimInfo[] ContactsField;
    
    private System.DateTime BirthDateField;
    
    private System.Guid IdField;
    
    private System.Guid CardIdField;
    
    private bool IsActiveField;
    
    private bool IsDeletedField;
    
    private bool IsVerifiedField;
    
    private bool IsLockedField;
    
    private bool IsFlaggedField;
    
    private AcsKeyInfo[] KeysField;
    
    private System.DateTime ModifiedDateField;
    
    private EmployeePositionInfo PositionField;
    
    private WorkScheduleSlimInfo[] SchedulesField;
    
    private WorkZoneSlimInfo[] PermissionsField;
    
    [DataMemberAttribute()]
    public AcsAccessLevelSlimInfo[] Contacts {
        get {
            return this.ContactsField;
        }
        set {
            this.ContactsField = value;
        }
    }
    
    [DataMemberAttribute()]
    public System.DateTime BirthDate {
        get {
            return this.BirthDateField;
        }
        set {
            this.BirthDateField = value;
        }
    }
    
    [DataMemberAttribute()]
    public System.Guid Id {
        get {
            return this.IdField;
        }
        set {
            this.IdField = value;
        }
    }
    
    [DataMemberAttribute()]
    public System.Guid CardId {
        get {
            return this.CardIdField;
        }
        set {
            this.CardIdField = value;
        }
    }
    
    [DataMemberAttribute()]
    public bool IsActive {
        get {
            return this.IsActiveField;
        }
        set {
            this.IsActiveField = value;
        }
    }
    
    [DataMemberAttribute()]
    public bool IsDeleted {
        get {
            return this.IsDeletedField;
        }
        set {
            this.IsDeletedField = value;
        }
    }
    
    [DataMemberAttribute()]
    public bool IsVerified {
        get {
            return this.IsVerifiedField;
        }
        set {
            this.IsVerifiedField = value;
        }
    }
    
    [DataMemberAttribute()]
    public bool IsLocked {
        get {
            return this.IsLockedField;
        }
        set {
            this.IsLockedField = value;
        }
    }
    
    [DataMemberAttribute()]
    public bool IsFlagged {
        get {
            return this.IsFlaggedField;
        }
        set {
            this.IsFlaggedField = value;
        }
    }
    
    [DataMemberAttribute()]
    public AcsKeyInfo[] Keys {
        get {
            return this.KeysField;
        }
        set {
            this.KeysField = value;
        }
    }
    
    [DataMemberAttribute()]
    public System.DateTime ModifiedDate {
        get {
            return this.ModifiedDateField;
        }
        set {
            this.ModifiedDateField = value;
        }
    }
    
    [DataMemberAttribute()]
    public EmployeePositionInfo Position {
        get {
            return this.PositionField;
        }
        set {
            this.PositionField = value;
        }
    }
    
    [DataMemberAttribute()]
    public WorkScheduleSlimInfo[] Schedules {
        get {
            return this.SchedulesField;
        }
        set {
            this.SchedulesField = value;
        }
    }
    
    [DataMemberAttribute()]
    public WorkZoneSlimInfo[] Permissions {
        get {
            return this.PermissionsField;
        }
        set {
            this.PermissionsField = value;
        }
    }
}

[DebuggerStepThrough()]
[GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
[DataContractAttribute(Name="AcsEmployeeSlimBase", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.Employees")]
[KnownTypeAttribute(typeof(EmployeeFullBase))]
[KnownTypeAttribute(typeof(EmployeeSlim))]
[KnownTypeAttribute(typeof(EmployeeFull))]
[KnownTypeAttribute(typeof(EmployeeSaveData))]
public class EmployeeBase : object, System.Runtime.Serialization.IExtensibleDataObject {
    
    private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
    
    private string CodeField;

    private string FirstNameField;
    
    private bool isEnabledField;
    
    private string LastNameField;
    
    private System.Nullable<int> LevelField;
    
    private string NotesField;
    
    public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
        get {
            return this.extensionDataField;
        }
        set {
            this.extensionDataField = value;
        }
    }
    
    [DataMemberAttribute()]
    public string Code {
        get {
            return this.CodeField;
        }
        set {
            this.CodeField = value;
        }
    }
    
    [DataMemberAttribute()]
    public string FirstName {
        get {
            return this.FirstNameField;
        }
        set {
            this.FirstNameField = value;
        }
    }
    
    [DataMemberAttribute()]
    public bool IsEnabled {
        get {
            return this.isEnabledField;
        }
        set {
            this.isEnabledField = value;
        }
    }
    
    [DataMemberAttribute()]
    public string LastName {
        get {
            return this.LastNameField;
        }
        set {
            this.LastNameField = value;
        }
    }
    
    [DataMemberAttribute()]
    public System.Nullable<int> Level {
        get {
            return this.LevelField;
        }
        set {
            this.LevelField = value;
        }
    }
    
    [DataMemberAttribute()]
    public string Notes {
        get {
            return this.NotesField;
        }
        set {
            this.NotesField = value;
        }
    }
}
