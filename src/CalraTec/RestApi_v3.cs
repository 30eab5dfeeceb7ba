namespace CalraTec
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.E" +
        "mployees")]
    public partial class AcsEmployeeDocumentsData : AcsEmployeeDocumentsSaveData {
        
        private string idField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.E" +
        "mployees")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AcsEmployeeDocumentsData))]
    public partial class AcsEmployeeDocumentsSaveData {
        
        private System.Nullable<System.DateTime> driverDateOfBirthField;
        
        private bool driverDateOfBirthFieldSpecified;
        
        private System.Nullable<System.DateTime> driverDateOfExpiryField;
        
        private bool driverDateOfExpiryFieldSpecified;
        
        private System.Nullable<System.DateTime> driverDateOfIssueField;
        
        private bool driverDateOfIssueFieldSpecified;
        
        private string driverFirstNameField;
        
        private string driverLastNameField;
        
        private string driverMiddleNameField;
        
        private string driverNumberField;
        
        private string driverPlaceOfBirthField;
        
        private string driverSeriesField;
        
        private string foreignPassportCodeOfIssuingStateField;
        
        private System.Nullable<System.DateTime> foreignPassportDateOfBirthField;
        
        private bool foreignPassportDateOfBirthFieldSpecified;
        
        private System.Nullable<System.DateTime> foreignPassportDateOfExpiryField;
        
        private bool foreignPassportDateOfExpiryFieldSpecified;
        
        private string foreignPassportFirstNameField;
        
        private string foreignPassportLastNameField;
        
        private string foreignPassportMRZField;
        
        private string foreignPassportMiddleNameField;
        
        private string foreignPassportNationalityField;
        
        private string foreignPassportNumberField;
        
        private string foreignPassportPersonalCodeField;
        
        private string foreignPassportSexField;
        
        private System.Nullable<System.DateTime> passportDateOfBirthField;
        
        private bool passportDateOfBirthFieldSpecified;
        
        private System.Nullable<System.DateTime> passportDateOfIssueField;
        
        private bool passportDateOfIssueFieldSpecified;
        
        private string passportDepartmentCodeField;
        
        private string passportFirstNameField;
        
        private string passportIssueField;
        
        private string passportLastNameField;
        
        private string passportMiddleNameField;
        
        private string passportNumberField;
        
        private string passportPlaceOfBirthField;
        
        private string passportRegistrationAddressField;
        
        private string passportSeriesField;
        
        private string passportSexField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public System.Nullable<System.DateTime> DriverDateOfBirth {
            get {
                return this.driverDateOfBirthField;
            }
            set {
                this.driverDateOfBirthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DriverDateOfBirthSpecified {
            get {
                return this.driverDateOfBirthFieldSpecified;
            }
            set {
                this.driverDateOfBirthFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public System.Nullable<System.DateTime> DriverDateOfExpiry {
            get {
                return this.driverDateOfExpiryField;
            }
            set {
                this.driverDateOfExpiryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DriverDateOfExpirySpecified {
            get {
                return this.driverDateOfExpiryFieldSpecified;
            }
            set {
                this.driverDateOfExpiryFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public System.Nullable<System.DateTime> DriverDateOfIssue {
            get {
                return this.driverDateOfIssueField;
            }
            set {
                this.driverDateOfIssueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DriverDateOfIssueSpecified {
            get {
                return this.driverDateOfIssueFieldSpecified;
            }
            set {
                this.driverDateOfIssueFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string DriverFirstName {
            get {
                return this.driverFirstNameField;
            }
            set {
                this.driverFirstNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string DriverLastName {
            get {
                return this.driverLastNameField;
            }
            set {
                this.driverLastNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string DriverMiddleName {
            get {
                return this.driverMiddleNameField;
            }
            set {
                this.driverMiddleNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string DriverNumber {
            get {
                return this.driverNumberField;
            }
            set {
                this.driverNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string DriverPlaceOfBirth {
            get {
                return this.driverPlaceOfBirthField;
            }
            set {
                this.driverPlaceOfBirthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public string DriverSeries {
            get {
                return this.driverSeriesField;
            }
            set {
                this.driverSeriesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string ForeignPassportCodeOfIssuingState {
            get {
                return this.foreignPassportCodeOfIssuingStateField;
            }
            set {
                this.foreignPassportCodeOfIssuingStateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public System.Nullable<System.DateTime> ForeignPassportDateOfBirth {
            get {
                return this.foreignPassportDateOfBirthField;
            }
            set {
                this.foreignPassportDateOfBirthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ForeignPassportDateOfBirthSpecified {
            get {
                return this.foreignPassportDateOfBirthFieldSpecified;
            }
            set {
                this.foreignPassportDateOfBirthFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public System.Nullable<System.DateTime> ForeignPassportDateOfExpiry {
            get {
                return this.foreignPassportDateOfExpiryField;
            }
            set {
                this.foreignPassportDateOfExpiryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ForeignPassportDateOfExpirySpecified {
            get {
                return this.foreignPassportDateOfExpiryFieldSpecified;
            }
            set {
                this.foreignPassportDateOfExpiryFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public string ForeignPassportFirstName {
            get {
                return this.foreignPassportFirstNameField;
            }
            set {
                this.foreignPassportFirstNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public string ForeignPassportLastName {
            get {
                return this.foreignPassportLastNameField;
            }
            set {
                this.foreignPassportLastNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public string ForeignPassportMRZ {
            get {
                return this.foreignPassportMRZField;
            }
            set {
                this.foreignPassportMRZField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public string ForeignPassportMiddleName {
            get {
                return this.foreignPassportMiddleNameField;
            }
            set {
                this.foreignPassportMiddleNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public string ForeignPassportNationality {
            get {
                return this.foreignPassportNationalityField;
            }
            set {
                this.foreignPassportNationalityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=17)]
        public string ForeignPassportNumber {
            get {
                return this.foreignPassportNumberField;
            }
            set {
                this.foreignPassportNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=18)]
        public string ForeignPassportPersonalCode {
            get {
                return this.foreignPassportPersonalCodeField;
            }
            set {
                this.foreignPassportPersonalCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=19)]
        public string ForeignPassportSex {
            get {
                return this.foreignPassportSexField;
            }
            set {
                this.foreignPassportSexField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=20)]
        public System.Nullable<System.DateTime> PassportDateOfBirth {
            get {
                return this.passportDateOfBirthField;
            }
            set {
                this.passportDateOfBirthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PassportDateOfBirthSpecified {
            get {
                return this.passportDateOfBirthFieldSpecified;
            }
            set {
                this.passportDateOfBirthFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=21)]
        public System.Nullable<System.DateTime> PassportDateOfIssue {
            get {
                return this.passportDateOfIssueField;
            }
            set {
                this.passportDateOfIssueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PassportDateOfIssueSpecified {
            get {
                return this.passportDateOfIssueFieldSpecified;
            }
            set {
                this.passportDateOfIssueFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=22)]
        public string PassportDepartmentCode {
            get {
                return this.passportDepartmentCodeField;
            }
            set {
                this.passportDepartmentCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=23)]
        public string PassportFirstName {
            get {
                return this.passportFirstNameField;
            }
            set {
                this.passportFirstNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=24)]
        public string PassportIssue {
            get {
                return this.passportIssueField;
            }
            set {
                this.passportIssueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=25)]
        public string PassportLastName {
            get {
                return this.passportLastNameField;
            }
            set {
                this.passportLastNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=26)]
        public string PassportMiddleName {
            get {
                return this.passportMiddleNameField;
            }
            set {
                this.passportMiddleNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=27)]
        public string PassportNumber {
            get {
                return this.passportNumberField;
            }
            set {
                this.passportNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=28)]
        public string PassportPlaceOfBirth {
            get {
                return this.passportPlaceOfBirthField;
            }
            set {
                this.passportPlaceOfBirthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=29)]
        public string PassportRegistrationAddress {
            get {
                return this.passportRegistrationAddressField;
            }
            set {
                this.passportRegistrationAddressField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=30)]
        public string PassportSeries {
            get {
                return this.passportSeriesField;
            }
            set {
                this.passportSeriesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=31)]
        public string PassportSex {
            get {
                return this.passportSexField;
            }
            set {
                this.passportSexField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Incide" +
        "ntDictionaries")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IncidentElementFullInfo))]
    public partial class IncidentSaveInfo {
        
        private string branchIDField;
        
        private System.Nullable<System.DateTime> dateField;
        
        private bool dateFieldSpecified;
        
        private string documentNumberField;
        
        private string documentTypeIDField;
        
        private string employeeIDField;
        
        private bool isIncludeToReportField;
        
        private bool isIncludeToReportFieldSpecified;
        
        private string locationClarificationIDField;
        
        private string locationIDField;
        
        private ViolatorSaveInfo[] membersSaveInfoField;
        
        private string securityGroupIDField;
        
        private string significanceIDField;
        
        private TangiblesSaveInfo[] tangiblesSaveInfoField;
        
        private string timeField;
        
        private string userIDField;
        
        private string vehicleCommentField;
        
        private string vehicleIDField;
        
        private string vehicleOrganizationIDField;
        
        private string violationDescriptionField;
        
        private string violationNatureIDField;
        
        private string violationTheftMethodIDField;
        
        private string violationTypeIDField;
        
        private ViolatorSaveInfo[] violatorSaveInfoField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string BranchID {
            get {
                return this.branchIDField;
            }
            set {
                this.branchIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public System.Nullable<System.DateTime> Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateSpecified {
            get {
                return this.dateFieldSpecified;
            }
            set {
                this.dateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string DocumentNumber {
            get {
                return this.documentNumberField;
            }
            set {
                this.documentNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string DocumentTypeID {
            get {
                return this.documentTypeIDField;
            }
            set {
                this.documentTypeIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string EmployeeID {
            get {
                return this.employeeIDField;
            }
            set {
                this.employeeIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool IsIncludeToReport {
            get {
                return this.isIncludeToReportField;
            }
            set {
                this.isIncludeToReportField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsIncludeToReportSpecified {
            get {
                return this.isIncludeToReportFieldSpecified;
            }
            set {
                this.isIncludeToReportFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string LocationClarificationID {
            get {
                return this.locationClarificationIDField;
            }
            set {
                this.locationClarificationIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string LocationID {
            get {
                return this.locationIDField;
            }
            set {
                this.locationIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=8)]
        public ViolatorSaveInfo[] MembersSaveInfo {
            get {
                return this.membersSaveInfoField;
            }
            set {
                this.membersSaveInfoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string SecurityGroupID {
            get {
                return this.securityGroupIDField;
            }
            set {
                this.securityGroupIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string SignificanceID {
            get {
                return this.significanceIDField;
            }
            set {
                this.significanceIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=11)]
        public TangiblesSaveInfo[] TangiblesSaveInfo {
            get {
                return this.tangiblesSaveInfoField;
            }
            set {
                this.tangiblesSaveInfoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="duration", IsNullable=true, Order=12)]
        public string Time {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public string UserID {
            get {
                return this.userIDField;
            }
            set {
                this.userIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public string VehicleComment {
            get {
                return this.vehicleCommentField;
            }
            set {
                this.vehicleCommentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public string VehicleID {
            get {
                return this.vehicleIDField;
            }
            set {
                this.vehicleIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public string VehicleOrganizationID {
            get {
                return this.vehicleOrganizationIDField;
            }
            set {
                this.vehicleOrganizationIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=17)]
        public string ViolationDescription {
            get {
                return this.violationDescriptionField;
            }
            set {
                this.violationDescriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=18)]
        public string ViolationNatureID {
            get {
                return this.violationNatureIDField;
            }
            set {
                this.violationNatureIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=19)]
        public string ViolationTheftMethodID {
            get {
                return this.violationTheftMethodIDField;
            }
            set {
                this.violationTheftMethodIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=20)]
        public string ViolationTypeID {
            get {
                return this.violationTypeIDField;
            }
            set {
                this.violationTypeIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=21)]
        public ViolatorSaveInfo[] ViolatorSaveInfo {
            get {
                return this.violatorSaveInfoField;
            }
            set {
                this.violatorSaveInfoField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Incide" +
        "ntDictionaries")]
    public partial class IncidentElementFullInfo : IncidentSaveInfo {
        
        private AcsEmployeeDocumentsData acsEmployeeDocumentsDataField;
        
        private AcsEmployeeFull acsEmployeeFullField;
        
        private string branchNameField;
        
        private string documentTypeNameField;
        
        private string employeeFullNameField;
        
        private string idField;
        
        private string locationClarificationNameField;
        
        private string locationNameField;
        
        private ViolatorFullInfo[] membersField;
        
        private string securityGroupNameField;
        
        private string significanceNameField;
        
        private TangiblesFullInfo[] tangiblesField;
        
        private AcsVehicle vehicleField;
        
        private string vehicleOrganizationNameField;
        
        private string violationNatureNameField;
        
        private string violationTheftMethodNameField;
        
        private string violationTypeNameField;
        
        private ViolatorFullInfo[] violatorsField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public AcsEmployeeDocumentsData AcsEmployeeDocumentsData {
            get {
                return this.acsEmployeeDocumentsDataField;
            }
            set {
                this.acsEmployeeDocumentsDataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public AcsEmployeeFull AcsEmployeeFull {
            get {
                return this.acsEmployeeFullField;
            }
            set {
                this.acsEmployeeFullField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string BranchName {
            get {
                return this.branchNameField;
            }
            set {
                this.branchNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string DocumentTypeName {
            get {
                return this.documentTypeNameField;
            }
            set {
                this.documentTypeNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string EmployeeFullName {
            get {
                return this.employeeFullNameField;
            }
            set {
                this.employeeFullNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string LocationClarificationName {
            get {
                return this.locationClarificationNameField;
            }
            set {
                this.locationClarificationNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string LocationName {
            get {
                return this.locationNameField;
            }
            set {
                this.locationNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=8)]
        public ViolatorFullInfo[] Members {
            get {
                return this.membersField;
            }
            set {
                this.membersField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string SecurityGroupName {
            get {
                return this.securityGroupNameField;
            }
            set {
                this.securityGroupNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string SignificanceName {
            get {
                return this.significanceNameField;
            }
            set {
                this.significanceNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=11)]
        public TangiblesFullInfo[] Tangibles {
            get {
                return this.tangiblesField;
            }
            set {
                this.tangiblesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public AcsVehicle Vehicle {
            get {
                return this.vehicleField;
            }
            set {
                this.vehicleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public string VehicleOrganizationName {
            get {
                return this.vehicleOrganizationNameField;
            }
            set {
                this.vehicleOrganizationNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public string ViolationNatureName {
            get {
                return this.violationNatureNameField;
            }
            set {
                this.violationNatureNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public string ViolationTheftMethodName {
            get {
                return this.violationTheftMethodNameField;
            }
            set {
                this.violationTheftMethodNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public string ViolationTypeName {
            get {
                return this.violationTypeNameField;
            }
            set {
                this.violationTypeNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=17)]
        public ViolatorFullInfo[] Violators {
            get {
                return this.violatorsField;
            }
            set {
                this.violatorsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.V" +
        "ehicle")]
    public partial class AcsVehicle : AcsVehicleSavedData {
        
        private string groupPathField;
        
        private string idField;
        
        private bool isRemovedField;

        private bool isRemovedFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string GroupPath {
            get {
                return this.groupPathField;
            }
            set {
                this.groupPathField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool IsRemoved {
            get {
                return this.isRemovedField;
            }
            set {
                this.isRemovedField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsRemovedSpecified {
            get {
                return this.isRemovedFieldSpecified;
            }
            set {
                this.isRemovedFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS.V" +
        "ehicle")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AcsVehicle))]
    public partial class AcsVehicleSavedData {
        
        private string brandField;
        
        private string colorField;
        
        private string commentField;
        
        private System.DateTime creationDateTimeField;
        
        private bool creationDateTimeFieldSpecified;
        
        private System.Nullable<System.DateTime> endDateTimeField;
        
        private bool endDateTimeFieldSpecified;
        
        private string groupIdField;
        
        private bool isLockField;
        
        private bool isLockFieldSpecified;
        
        private System.DateTime modificationDateTimeField;
        
        private bool modificationDateTimeFieldSpecified;
        
        private string nameField;
        
        private string registrationNumberField;
        
        private System.Nullable<System.DateTime> startDateTimeField;
        
        private bool startDateTimeFieldSpecified;
        
        private DictionaryElementInfo vehicleTypeField;
        
        private string vehicleTypeIDField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string Brand {
            get {
                return this.brandField;
            }
            set {
                this.brandField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string Color {
            get {
                return this.colorField;
            }
            set {
                this.colorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string Comment {
            get {
                return this.commentField;
            }
            set {
                this.commentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public System.DateTime CreationDateTime {
            get {
                return this.creationDateTimeField;
            }
            set {
                this.creationDateTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CreationDateTimeSpecified {
            get {
                return this.creationDateTimeFieldSpecified;
            }
            set {
                this.creationDateTimeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public System.Nullable<System.DateTime> EndDateTime {
            get {
                return this.endDateTimeField;
            }
            set {
                this.endDateTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EndDateTimeSpecified {
            get {
                return this.endDateTimeFieldSpecified;
            }
            set {
                this.endDateTimeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string GroupId {
            get {
                return this.groupIdField;
            }
            set {
                this.groupIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool IsLock {
            get {
                return this.isLockField;
            }
            set {
                this.isLockField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsLockSpecified {
            get {
                return this.isLockFieldSpecified;
            }
            set {
                this.isLockFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public System.DateTime ModificationDateTime {
            get {
                return this.modificationDateTimeField;
            }
            set {
                this.modificationDateTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ModificationDateTimeSpecified {
            get {
                return this.modificationDateTimeFieldSpecified;
            }
            set {
                this.modificationDateTimeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string RegistrationNumber {
            get {
                return this.registrationNumberField;
            }
            set {
                this.registrationNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public System.Nullable<System.DateTime> StartDateTime {
            get {
                return this.startDateTimeField;
            }
            set {
                this.startDateTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool StartDateTimeSpecified {
            get {
                return this.startDateTimeFieldSpecified;
            }
            set {
                this.startDateTimeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public DictionaryElementInfo VehicleType {
            get {
                return this.vehicleTypeField;
            }
            set {
                this.vehicleTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public string VehicleTypeID {
            get {
                return this.vehicleTypeIDField;
            }
            set {
                this.vehicleTypeIDField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Incide" +
        "ntDictionaries")]
    public partial class IncidentsInfoData {
        
        private long countField;
        
        private bool countFieldSpecified;
        
        private IncidentElementFullInfo[] incidentsField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public long Count {
            get {
                return this.countField;
            }
            set {
                this.countField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CountSpecified {
            get {
                return this.countFieldSpecified;
            }
            set {
                this.countFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=1)]
        public IncidentElementFullInfo[] Incidents {
            get {
                return this.incidentsField;
            }
            set {
                this.incidentsField = value;
            }
        }
    }
}
