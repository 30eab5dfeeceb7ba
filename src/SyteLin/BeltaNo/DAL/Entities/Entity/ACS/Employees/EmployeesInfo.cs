namespace SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EmployeesInfoData", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.ACS.Employees")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class EmployeesInfoData : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private long CountField;
        
        private AcsEmployeeSlim[] EmployeesField;
        
        private int FoundIndexField;
        
        private bool IsFoundField;
        
        private int PageNumberField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long Count {
            get {
                return this.CountField;
            }
            set {
                this.CountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.AcsEmployeeSlim[] Employees {
            get {
                return this.EmployeesField;
            }
            set {
                this.EmployeesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int FoundIndex {
            get {
                return this.FoundIndexField;
            }
            set {
                this.FoundIndexField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsFound {
            get {
                return this.IsFoundField;
            }
            set {
                this.IsFoundField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PageNumber {
            get {
                return this.PageNumberField;
            }
            set {
                this.PageNumberField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsEmployeeSlimBase", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.ACS.Employees")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AcsEmployeeFullBase))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AcsEmployeeSlim))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AcsEmployeeSaveData))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AcsEmployeeFull))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AcsEmployeeInfo))]
    public class AcsEmployeeSlimBase : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string CommentField;
        
        private string FirstNameField;
        
        private bool IsLockedField;
        
        private string LastNameField;
        
        private System.Nullable<int> NumberField;
        
        private string SecondNameField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Comment {
            get {
                return this.CommentField;
            }
            set {
                this.CommentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FirstName {
            get {
                return this.FirstNameField;
            }
            set {
                this.FirstNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsLocked {
            get {
                return this.IsLockedField;
            }
            set {
                this.IsLockedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LastName {
            get {
                return this.LastNameField;
            }
            set {
                this.LastNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> Number {
            get {
                return this.NumberField;
            }
            set {
                this.NumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SecondName {
            get {
                return this.SecondNameField;
            }
            set {
                this.SecondNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsEmployeeSlim", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.ACS.Employees")]
    public class AcsEmployeeSlim : AcsEmployeeSlimBase {
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccessLevelSlimInfo[] AccessLevelsField;
        
        private System.DateTime CreationDateTimeField;
        
        private System.Guid EmployeeGroupIDField;
        
        private string EmployeeGroupPathField;
        
        private string GroupCodeField;
        
        private System.Guid IDField;
        
        private bool IsAccessLevelsInheritedField;
        
        private bool IsPhotoAnyField;
        
        private bool IsRemovedField;
        
        private bool IsWorkSchedulesInheritedField;
        
        private bool IsWorkZonesInheritedField;
        
        private global::AcsKeyInfo[] KeysField;
        
        private System.DateTime ModificationDateTimeField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.LEmployeePositionInfo PositionField;
        
        private System.Nullable<long> RowNumberField;
        
        private global::WorkScheduleSlimInfo[] WorkSchedulesField;
        
        private global::WorkZoneSlimInfo[] WorkZonesField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.AccessLevels.AcsAccessLevelSlimInfo[] AccessLevels {
            get {
                return this.AccessLevelsField;
            }
            set {
                this.AccessLevelsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime CreationDateTime {
            get {
                return this.CreationDateTimeField;
            }
            set {
                this.CreationDateTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid EmployeeGroupID {
            get {
                return this.EmployeeGroupIDField;
            }
            set {
                this.EmployeeGroupIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EmployeeGroupPath {
            get {
                return this.EmployeeGroupPathField;
            }
            set {
                this.EmployeeGroupPathField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string GroupCode {
            get {
                return this.GroupCodeField;
            }
            set {
                this.GroupCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid ID {
            get {
                return this.IDField;
            }
            set {
                this.IDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsAccessLevelsInherited {
            get {
                return this.IsAccessLevelsInheritedField;
            }
            set {
                this.IsAccessLevelsInheritedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsPhotoAny {
            get {
                return this.IsPhotoAnyField;
            }
            set {
                this.IsPhotoAnyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsRemoved {
            get {
                return this.IsRemovedField;
            }
            set {
                this.IsRemovedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsWorkSchedulesInherited {
            get {
                return this.IsWorkSchedulesInheritedField;
            }
            set {
                this.IsWorkSchedulesInheritedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsWorkZonesInherited {
            get {
                return this.IsWorkZonesInheritedField;
            }
            set {
                this.IsWorkZonesInheritedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::AcsKeyInfo[] Keys {
            get {
                return this.KeysField;
            }
            set {
                this.KeysField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime ModificationDateTime {
            get {
                return this.ModificationDateTimeField;
            }
            set {
                this.ModificationDateTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.LEmployeePositionInfo Position {
            get {
                return this.PositionField;
            }
            set {
                this.PositionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<long> RowNumber {
            get {
                return this.RowNumberField;
            }
            set {
                this.RowNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::WorkScheduleSlimInfo[] WorkSchedules {
            get {
                return this.WorkSchedulesField;
            }
            set {
                this.WorkSchedulesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::WorkZoneSlimInfo[] WorkZones {
            get {
                return this.WorkZonesField;
            }
            set {
                this.WorkZonesField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsEmployeeFullBase", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.ACS.Employees")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AcsEmployeeSaveData))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AcsEmployeeFull))]
    public class AcsEmployeeFullBase : AcsEmployeeSlimBase {
        
        private string AuthorityField;
        
        private System.Nullable<System.DateTime> DateOfIssueField;
        
        private bool IsChangePinField;
        
        private System.Nullable<long> PINCodeField;
        
        private string PINCodeDescriptionField;
        
        private System.Nullable<long> PINCodeUnderPressureField;
        
        private string PINCodeUnderPressureDescriptionField;
        
        private string PassportIssueField;
        
        private string PassportNumberField;
        
        private string RegistrationAddressField;
        
        private string ResidentialAddressField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Authority {
            get {
                return this.AuthorityField;
            }
            set {
                this.AuthorityField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> DateOfIssue {
            get {
                return this.DateOfIssueField;
            }
            set {
                this.DateOfIssueField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsChangePin {
            get {
                return this.IsChangePinField;
            }
            set {
                this.IsChangePinField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<long> PINCode {
            get {
                return this.PINCodeField;
            }
            set {
                this.PINCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PINCodeDescription {
            get {
                return this.PINCodeDescriptionField;
            }
            set {
                this.PINCodeDescriptionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<long> PINCodeUnderPressure {
            get {
                return this.PINCodeUnderPressureField;
            }
            set {
                this.PINCodeUnderPressureField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PINCodeUnderPressureDescription {
            get {
                return this.PINCodeUnderPressureDescriptionField;
            }
            set {
                this.PINCodeUnderPressureDescriptionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PassportIssue {
            get {
                return this.PassportIssueField;
            }
            set {
                this.PassportIssueField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PassportNumber {
            get {
                return this.PassportNumberField;
            }
            set {
                this.PassportNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RegistrationAddress {
            get {
                return this.RegistrationAddressField;
            }
            set {
                this.RegistrationAddressField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ResidentialAddress {
            get {
                return this.ResidentialAddressField;
            }
            set {
                this.ResidentialAddressField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsEmployeeFull", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.ACS.Employees")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class AcsEmployeeFull : AcsEmployeeFullBase {
        
        private System.DateTime CreationDateTimeField;
        
        private System.Guid EmployeeGroupIDField;
        
        private string EmployeeGroupPathField;
        
        private System.Guid IDField;
        
        private bool IsRemovedField;
        
        private System.DateTime ModificationDateTimeField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.LEmployeePositionInfo PositionField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime CreationDateTime {
            get {
                return this.CreationDateTimeField;
            }
            set {
                this.CreationDateTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid EmployeeGroupID {
            get {
                return this.EmployeeGroupIDField;
            }
            set {
                this.EmployeeGroupIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EmployeeGroupPath {
            get {
                return this.EmployeeGroupPathField;
            }
            set {
                this.EmployeeGroupPathField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid ID {
            get {
                return this.IDField;
            }
            set {
                this.IDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsRemoved {
            get {
                return this.IsRemovedField;
            }
            set {
                this.IsRemovedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime ModificationDateTime {
            get {
                return this.ModificationDateTimeField;
            }
            set {
                this.ModificationDateTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.LEmployeePositionInfo Position {
            get {
                return this.PositionField;
            }
            set {
                this.PositionField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsEmployeeSaveData", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.ACS.Employees")]
    public class AcsEmployeeSaveData : AcsEmployeeFullBase {
        
        private System.Nullable<System.Guid> EmployeePositionIDField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> EmployeePositionID {
            get {
                return this.EmployeePositionIDField;
            }
            set {
                this.EmployeePositionIDField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsEmployeeInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.ACS.Employees")]
    public class AcsEmployeeInfo : AcsEmployeeSlimBase {
        
        private string GroupCodeField;
        
        private System.Guid GroupIDField;
        
        private string GroupNameField;
        
        private string GroupPathField;
        
        private System.Guid IDField;
        
        private string PositionCodeField;
        
        private string PositionNameField;
        
        private System.Guid SecurityGroupIDField;
        
        private string SecurityGroupNameField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string GroupCode {
            get {
                return this.GroupCodeField;
            }
            set {
                this.GroupCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid GroupID {
            get {
                return this.GroupIDField;
            }
            set {
                this.GroupIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string GroupName {
            get {
                return this.GroupNameField;
            }
            set {
                this.GroupNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string GroupPath {
            get {
                return this.GroupPathField;
            }
            set {
                this.GroupPathField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid ID {
            get {
                return this.IDField;
            }
            set {
                this.IDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PositionCode {
            get {
                return this.PositionCodeField;
            }
            set {
                this.PositionCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PositionName {
            get {
                return this.PositionNameField;
            }
            set {
                this.PositionNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid SecurityGroupID {
            get {
                return this.SecurityGroupIDField;
            }
            set {
                this.SecurityGroupIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SecurityGroupName {
            get {
                return this.SecurityGroupNameField;
            }
            set {
                this.SecurityGroupNameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="EmployeeInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.ACS.Employees")]
    public class EmployeeInfo : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.Guid EmployeeIDField;
        
        private VariableInfo[] FieldsField;
        
        private byte[] PhotoField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid EmployeeID {
            get {
                return this.EmployeeIDField;
            }
            set {
                this.EmployeeIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.VariableInfo[] Fields {
            get {
                return this.FieldsField;
            }
            set {
                this.FieldsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Photo {
            get {
                return this.PhotoField;
            }
            set {
                this.PhotoField = value;
            }
        }
    }
}
