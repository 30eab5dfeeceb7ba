namespace SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries {
    using CalraTec;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="IncidentSaveInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
    "ity.IncidentDictionaries")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(IncidentElementFullInfo))]
    public class IncidentSaveInfo : object, System.Runtime.Serialization.IExtensibleDataObject {
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        private System.Nullable<System.Guid> BranchIDField;
        private System.Nullable<System.DateTime> DateField;
        private string DocumentNumberField;
        private System.Nullable<System.Guid> DocumentTypeIDField;
        private System.Nullable<System.Guid> EmployeeIDField;
        private bool IsIncludeToReportField;
        private System.Nullable<System.Guid> LocationClarificationIDField;
        private System.Nullable<System.Guid> LocationIDField;
        private ViolatorSaveInfo[] MembersSaveInfoField;
        private System.Nullable<System.Guid> SecurityGroupIDField;
        private System.Nullable<System.Guid> SignificanceIDField;
        private TangiblesSaveInfo[] TangiblesSaveInfoField;
        private System.Nullable<System.TimeSpan> TimeField;
        private System.Guid UserIDField;
        private string VehicleCommentField;
        private System.Nullable<System.Guid> VehicleIDField;
        private System.Nullable<System.Guid> VehicleOrganizationIDField;
        private string ViolationDescriptionField;
        private System.Nullable<System.Guid> ViolationNatureIDField;
        private System.Nullable<System.Guid> ViolationTheftMethodIDField;
        private System.Nullable<System.Guid> ViolationTypeIDField;
        private ViolatorSaveInfo[] ViolatorSaveInfoField;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> BranchID {
            get {
                return this.BranchIDField;
            }
            set {
                this.BranchIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> Date {
            get {
                return this.DateField;
            }
            set {
                this.DateField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DocumentNumber {
            get {
                return this.DocumentNumberField;
            }
            set {
                this.DocumentNumberField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> DocumentTypeID {
            get {
                return this.DocumentTypeIDField;
            }
            set {
                this.DocumentTypeIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> EmployeeID {
            get {
                return this.EmployeeIDField;
            }
            set {
                this.EmployeeIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsIncludeToReport {
            get {
                return this.IsIncludeToReportField;
            }
            set {
                this.IsIncludeToReportField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> LocationClarificationID {
            get {
                return this.LocationClarificationIDField;
            }
            set {
                this.LocationClarificationIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> LocationID {
            get {
                return this.LocationIDField;
            }
            set {
                this.LocationIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ViolatorSaveInfo[] MembersSaveInfo {
            get {
                return this.MembersSaveInfoField;
            }
            set {
                this.MembersSaveInfoField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> SecurityGroupID {
            get {
                return this.SecurityGroupIDField;
            }
            set {
                this.SecurityGroupIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> SignificanceID {
            get {
                return this.SignificanceIDField;
            }
            set {
                this.SignificanceIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public TangiblesSaveInfo[] TangiblesSaveInfo {
            get {
                return this.TangiblesSaveInfoField;
            }
            set {
                this.TangiblesSaveInfoField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.TimeSpan> Time {
            get {
                return this.TimeField;
            }
            set {
                this.TimeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid UserID {
            get {
                return this.UserIDField;
            }
            set {
                this.UserIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string VehicleComment {
            get {
                return this.VehicleCommentField;
            }
            set {
                this.VehicleCommentField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> VehicleID {
            get {
                return this.VehicleIDField;
            }
            set {
                this.VehicleIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> VehicleOrganizationID {
            get {
                return this.VehicleOrganizationIDField;
            }
            set {
                this.VehicleOrganizationIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ViolationDescription {
            get {
                return this.ViolationDescriptionField;
            }
            set {
                this.ViolationDescriptionField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> ViolationNatureID {
            get {
                return this.ViolationNatureIDField;
            }
            set {
                this.ViolationNatureIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> ViolationTheftMethodID {
            get {
                return this.ViolationTheftMethodIDField;
            }
            set {
                this.ViolationTheftMethodIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> ViolationTypeID {
            get {
                return this.ViolationTypeIDField;
            }
            set {
                this.ViolationTypeIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ViolatorSaveInfo[] ViolatorSaveInfo {
            get {
                return this.ViolatorSaveInfoField;
            }
            set {
                this.ViolatorSaveInfoField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="IncidentElementFullInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
    "ity.IncidentDictionaries")]
    public class IncidentElementFullInfo : IncidentSaveInfo {
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.AcsEmployeeDocumentsData AcsEmployeeDocumentsDataField;
        private AcsEmployeeFull AcsEmployeeFullField;
        private string BranchNameField;
        private string DocumentTypeNameField;
        private string EmployeeFullNameField;
        private System.Guid IDField;
        private string LocationClarificationNameField;
        private string LocationNameField;
        private ViolatorFullInfo[] MembersField;
        private string SecurityGroupNameField;
        private string SignificanceNameField;
        private TangiblesFullInfo[] TangiblesField;
        private AcsVehicle VehicleField;
        private string VehicleOrganizationNameField;
        private string ViolationNatureNameField;
        private string ViolationTheftMethodNameField;
        private string ViolationTypeNameField;
        private ViolatorFullInfo[] ViolatorsField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.AcsEmployeeDocumentsData AcsEmployeeDocumentsData {
            get {
                return this.AcsEmployeeDocumentsDataField;
            }
            set {
                this.AcsEmployeeDocumentsDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcsEmployeeFull AcsEmployeeFull {
            get {
                return this.AcsEmployeeFullField;
            }
            set {
                this.AcsEmployeeFullField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BranchName {
            get {
                return this.BranchNameField;
            }
            set {
                this.BranchNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DocumentTypeName {
            get {
                return this.DocumentTypeNameField;
            }
            set {
                this.DocumentTypeNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EmployeeFullName {
            get {
                return this.EmployeeFullNameField;
            }
            set {
                this.EmployeeFullNameField = value;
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
        public string LocationClarificationName {
            get {
                return this.LocationClarificationNameField;
            }
            set {
                this.LocationClarificationNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LocationName {
            get {
                return this.LocationNameField;
            }
            set {
                this.LocationNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ViolatorFullInfo[] Members {
            get {
                return this.MembersField;
            }
            set {
                this.MembersField = value;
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

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SignificanceName {
            get {
                return this.SignificanceNameField;
            }
            set {
                this.SignificanceNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public TangiblesFullInfo[] Tangibles {
            get {
                return this.TangiblesField;
            }
            set {
                this.TangiblesField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public AcsVehicle Vehicle {
            get {
                return this.VehicleField;
            }
            set {
                this.VehicleField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string VehicleOrganizationName {
            get {
                return this.VehicleOrganizationNameField;
            }
            set {
                this.VehicleOrganizationNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ViolationNatureName {
            get {
                return this.ViolationNatureNameField;
            }
            set {
                this.ViolationNatureNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ViolationTheftMethodName {
            get {
                return this.ViolationTheftMethodNameField;
            }
            set {
                this.ViolationTheftMethodNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ViolationTypeName {
            get {
                return this.ViolationTypeNameField;
            }
            set {
                this.ViolationTypeNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ViolatorFullInfo[] Violators {
            get {
                return this.ViolatorsField;
            }
            set {
                this.ViolatorsField = value;
            }
        }
    }
}
