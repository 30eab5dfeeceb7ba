namespace OrionWsdlService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TOperationResultStrings {
        private bool successField;
        
        private TServiceError serviceErrorField;
        
        private string[] operationResultField;
        
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        public TServiceError ServiceError {
            get {
                return this.serviceErrorField;
            }
            set {
                this.serviceErrorField = value;
            }
        }
        
        public string[] OperationResult {
            get {
                return this.operationResultField;
            }
            set {
                this.operationResultField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TOperationResultPersonData {
        private bool successField;
        
        private TServiceError serviceErrorField;
        
        private TPersonData operationResultField;
        
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        public TServiceError ServiceError {
            get {
                return this.serviceErrorField;
            }
            set {
                this.serviceErrorField = value;
            }
        }
        
        public TPersonData OperationResult {
            get {
                return this.operationResultField;
            }
            set {
                this.operationResultField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TPersonData {
        
        private int idField;
        
        private string lastNameField;
        
        private string firstNameField;
        
        private string middleNameField;
        
        private System.DateTime birthDateField;
        
        private string companyField;
        
        private string departmentField;
        
        private string positionField;
        
        private int companyIdField;
        
        private int departmentIdField;
        
        private int positionIdField;
        
        private string tabNumField;
        
        private string phoneField;
        
        private string homePhoneField;
        
        private string addressField;
        
        private byte[] photoField;
        
        private int accessLevelIdField;
        
        private int statusField;
        
        private int contactIdIndexField;
        
        private bool isLockedDayCrossingField;
        
        private bool isFreeSheduleField;
        
        private string externalIdField;
        
        private bool isInArchiveField;
        
        private int documentTypeField;
        
        private string documentSerialsField;
        
        private string documentNumberField;
        
        private System.DateTime documentIssueDateField;
        
        private System.DateTime documentEndingDateField;
        
        private string documentIsserField;
        
        private string documentIsserCodeField;
        
        private int sexField;
        
        private string birthplaceField;
        
        private string emailListField;
        
        private System.DateTime archivingTimeStampField;
        
        private bool isInBlackListField;
        
        private bool isDismissedField;
        
        private string blackListCommentField;
        
        private System.DateTime changeTimeField;
        
        private string itnField;
        
        private string dismissedCommentField;
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public string LastName {
            get {
                return this.lastNameField;
            }
            set {
                this.lastNameField = value;
            }
        }
        
        public string FirstName {
            get {
                return this.firstNameField;
            }
            set {
                this.firstNameField = value;
            }
        }
        
        public string MiddleName {
            get {
                return this.middleNameField;
            }
            set {
                this.middleNameField = value;
            }
        }
        
        public System.DateTime BirthDate {
            get {
                return this.birthDateField;
            }
            set {
                this.birthDateField = value;
            }
        }
        
        public string Company {
            get {
                return this.companyField;
            }
            set {
                this.companyField = value;
            }
        }
        
        public string Department {
            get {
                return this.departmentField;
            }
            set {
                this.departmentField = value;
            }
        }
        
        public string Position {
            get {
                return this.positionField;
            }
            set {
                this.positionField = value;
            }
        }
        
        public int CompanyId {
            get {
                return this.companyIdField;
            }
            set {
                this.companyIdField = value;
            }
        }
        
        public int DepartmentId {
            get {
                return this.departmentIdField;
            }
            set {
                this.departmentIdField = value;
            }
        }
        
        public int PositionId {
            get {
                return this.positionIdField;
            }
            set {
                this.positionIdField = value;
            }
        }
        
        public string TabNum {
            get {
                return this.tabNumField;
            }
            set {
                this.tabNumField = value;
            }
        }
        
        public string Phone {
            get {
                return this.phoneField;
            }
            set {
                this.phoneField = value;
            }
        }
        
        public string HomePhone {
            get {
                return this.homePhoneField;
            }
            set {
                this.homePhoneField = value;
            }
        }
        
        public string Address {
            get {
                return this.addressField;
            }
            set {
                this.addressField = value;
            }
        }
        
        [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")]
        public byte[] Photo {
            get {
                return this.photoField;
            }
            set {
                this.photoField = value;
            }
        }
        
        public int AccessLevelId {
            get {
                return this.accessLevelIdField;
            }
            set {
                this.accessLevelIdField = value;
            }
        }
        
        public int Status {
            get {
                return this.statusField;
            }
            set {
                this.statusField = value;
            }
        }
        
        public int ContactIdIndex {
            get {
                return this.contactIdIndexField;
            }
            set {
                this.contactIdIndexField = value;
            }
        }
        
        public bool IsLockedDayCrossing {
            get {
                return this.isLockedDayCrossingField;
            }
            set {
                this.isLockedDayCrossingField = value;
            }
        }
        
        public bool IsFreeShedule {
            get {
                return this.isFreeSheduleField;
            }
            set {
                this.isFreeSheduleField = value;
            }
        }
        
        public string ExternalId {
            get {
                return this.externalIdField;
            }
            set {
                this.externalIdField = value;
            }
        }
        
        public bool IsInArchive {
            get {
                return this.isInArchiveField;
            }
            set {
                this.isInArchiveField = value;
            }
        }
        
        public int DocumentType {
            get {
                return this.documentTypeField;
            }
            set {
                this.documentTypeField = value;
            }
        }
        
        public string DocumentSerials {
            get {
                return this.documentSerialsField;
            }
            set {
                this.documentSerialsField = value;
            }
        }
        
        public string DocumentNumber {
            get {
                return this.documentNumberField;
            }
            set {
                this.documentNumberField = value;
            }
        }
        
        public System.DateTime DocumentIssueDate {
            get {
                return this.documentIssueDateField;
            }
            set {
                this.documentIssueDateField = value;
            }
        }
        
        public System.DateTime DocumentEndingDate {
            get {
                return this.documentEndingDateField;
            }
            set {
                this.documentEndingDateField = value;
            }
        }
        
        public string DocumentIsser {
            get {
                return this.documentIsserField;
            }
            set {
                this.documentIsserField = value;
            }
        }
        
        public string DocumentIsserCode {
            get {
                return this.documentIsserCodeField;
            }
            set {
                this.documentIsserCodeField = value;
            }
        }
        
        public int Sex {
            get {
                return this.sexField;
            }
            set {
                this.sexField = value;
            }
        }
        
        public string Birthplace {
            get {
                return this.birthplaceField;
            }
            set {
                this.birthplaceField = value;
            }
        }
        
        public string EmailList {
            get {
                return this.emailListField;
            }
            set {
                this.emailListField = value;
            }
        }
        
        public System.DateTime ArchivingTimeStamp {
            get {
                return this.archivingTimeStampField;
            }
            set {
                this.archivingTimeStampField = value;
            }
        }
        
        public bool IsInBlackList {
            get {
                return this.isInBlackListField;
            }
            set {
                this.isInBlackListField = value;
            }
        }
        
        public bool IsDismissed {
            get {
                return this.isDismissedField;
            }
            set {
                this.isDismissedField = value;
            }
        }
        
        public string BlackListComment {
            get {
                return this.blackListCommentField;
            }
            set {
                this.blackListCommentField = value;
            }
        }
        
        public System.DateTime ChangeTime {
            get {
                return this.changeTimeField;
            }
            set {
                this.changeTimeField = value;
            }
        }
        
        public string Itn {
            get {
                return this.itnField;
            }
            set {
                this.itnField = value;
            }
        }
        
        public string DismissedComment {
            get {
                return this.dismissedCommentField;
            }
            set {
                this.dismissedCommentField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TOperationResultPersons {
        private bool successField;
        
        private TServiceError serviceErrorField;
        
        private TPersonData[] operationResultField;
        
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        public TServiceError ServiceError {
            get {
                return this.serviceErrorField;
            }
            set {
                this.serviceErrorField = value;
            }
        }
        
        public TPersonData[] OperationResult {
            get {
                return this.operationResultField;
            }
            set {
                this.operationResultField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TOperationResultEntryPoints {
        private bool successField;
        
        private TServiceError serviceErrorField;
        
        private TEntryPoint[] operationResultField;
        
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        public TServiceError ServiceError {
            get {
                return this.serviceErrorField;
            }
            set {
                this.serviceErrorField = value;
            }
        }
        
        public TEntryPoint[] OperationResult {
            get {
                return this.operationResultField;
            }
            set {
                this.operationResultField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TEntryPoint {
        private int idField;
        
        private string nameField;
        
        private int enterAccessZoneIdField;
        
        private int exitAccessZoneIdField;
        
        private int entryPointTypeField;
        
        private int[] readersField;
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public int EnterAccessZoneId {
            get {
                return this.enterAccessZoneIdField;
            }
            set {
                this.enterAccessZoneIdField = value;
            }
        }
        
        public int ExitAccessZoneId {
            get {
                return this.exitAccessZoneIdField;
            }
            set {
                this.exitAccessZoneIdField = value;
            }
        }
        
        public int EntryPointType {
            get {
                return this.entryPointTypeField;
            }
            set {
                this.entryPointTypeField = value;
            }
        }
        
        public int[] Readers {
            get {
                return this.readersField;
            }
            set {
                this.readersField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TAccessZone {
        private int idField;
        private string nameField;
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TOperationResultAccessZones {
        private bool successField;
        private TServiceError serviceErrorField;
        private TAccessZone[] operationResultField;
        
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        public TServiceError ServiceError {
            get {
                return this.serviceErrorField;
            }
            set {
                this.serviceErrorField = value;
            }
        }
        
        public TAccessZone[] OperationResult {
            get {
                return this.operationResultField;
            }
            set {
                this.operationResultField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TOperationResultAccessLevel {
        private bool successField;
        private TServiceError serviceErrorField;
        private TAccessLevel operationResultField;
        
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        public TServiceError ServiceError {
            get {
                return this.serviceErrorField;
            }
            set {
                this.serviceErrorField = value;
            }
        }
        
        public TAccessLevel OperationResult {
            get {
                return this.operationResultField;
            }
            set {
                this.operationResultField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TAccessLevel {
        
        private int idField;
        
        private string nameField;
        
        private string descriptionField;
        
        private TAccessLevelItem[] itemsField;
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        public TAccessLevelItem[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TOperationResultAccessLevels {
        private bool successField;
        private TServiceError serviceErrorField;
        private TAccessLevel[] operationResultField;
        
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        public TServiceError ServiceError {
            get {
                return this.serviceErrorField;
            }
            set {
                this.serviceErrorField = value;
            }
        }
        public TAccessLevel[] OperationResult {
            get {
                return this.operationResultField;
            }
            set {
                this.operationResultField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TOperationResultInt {
        private bool successField;
        
        private TServiceError serviceErrorField;
        
        private int operationResultField;
        
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        public TServiceError ServiceError {
            get {
                return this.serviceErrorField;
            }
            set {
                this.serviceErrorField = value;
            }
        }
        
        public int OperationResult {
            get {
                return this.operationResultField;
            }
            set {
                this.operationResultField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TEventAccessFlags {
        
        private bool isBlockedField;
        
        private bool isNoRightsField;
        
        private bool isBrokenAntipassbackField;
        
        private bool isBrokenTimeWindowField;
        
        private bool isExpiredField;
        
        private bool isAdditionalCodeInputErrorField;
        
        private bool isDuressCodeField;
        
        private bool isConfirmationCodeErrorField;
        
        private bool isConfirmationWaitingField;
        
        public bool IsBlocked {
            get {
                return this.isBlockedField;
            }
            set {
                this.isBlockedField = value;
            }
        }
        
        public bool IsNoRights {
            get {
                return this.isNoRightsField;
            }
            set {
                this.isNoRightsField = value;
            }
        }
        
        public bool IsBrokenAntipassback {
            get {
                return this.isBrokenAntipassbackField;
            }
            set {
                this.isBrokenAntipassbackField = value;
            }
        }
        
        public bool IsBrokenTimeWindow {
            get {
                return this.isBrokenTimeWindowField;
            }
            set {
                this.isBrokenTimeWindowField = value;
            }
        }
        
        public bool IsExpired {
            get {
                return this.isExpiredField;
            }
            set {
                this.isExpiredField = value;
            }
        }
        
        public bool IsAdditionalCodeInputError {
            get {
                return this.isAdditionalCodeInputErrorField;
            }
            set {
                this.isAdditionalCodeInputErrorField = value;
            }
        }
        
        public bool IsDuressCode {
            get {
                return this.isDuressCodeField;
            }
            set {
                this.isDuressCodeField = value;
            }
        }
        
        public bool IsConfirmationCodeError {
            get {
                return this.isConfirmationCodeErrorField;
            }
            set {
                this.isConfirmationCodeErrorField = value;
            }
        }
        
        public bool IsConfirmationWaiting {
            get {
                return this.isConfirmationWaitingField;
            }
            set {
                this.isConfirmationWaitingField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.AlarusSerializableAttribute()]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TEvent {
        private string eventIdField;
        private int eventTypeIdField;
        private System.DateTime eventDateField;
        private string descriptionField;
        private int computerIdField;
        private int comPortNumberField;
        private int pKUAddressField;
        private int devAddressField;
        private int zoneAddressField;
        private int accessPointIdField;
        private string accessPointNameField;
        private int accessZoneIdField;
        private int passModeField;
        private string cardNoField;
        
        private int personIdField;
        
        private string lastNameField;
        
        private string firstNameField;
        
        private string middleNameField;
        
        private System.DateTime birthDateField;
        
        private string tabNumField;
        
        private int itemIdField;
        
        private string itemTypeField;
        
        private int sectionIdField;
        
        private int readerIdField;
        
        private TEventAccessFlags accessFlagsField;
        
        public string EventId {
            get {
                return this.eventIdField;
            }
            set {
                this.eventIdField = value;
            }
        }
        
        public int EventTypeId {
            get {
                return this.eventTypeIdField;
            }
            set {
                this.eventTypeIdField = value;
            }
        }
        
        public System.DateTime EventDate {
            get {
                return this.eventDateField;
            }
            set {
                this.eventDateField = value;
            }
        }
        
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        public int ComputerId {
            get {
                return this.computerIdField;
            }
            set {
                this.computerIdField = value;
            }
        }
        
        public int ComPortNumber {
            get {
                return this.comPortNumberField;
            }
            set {
                this.comPortNumberField = value;
            }
        }
        
        public int PKUAddress {
            get {
                return this.pKUAddressField;
            }
            set {
                this.pKUAddressField = value;
            }
        }
        
        public int DevAddress {
            get {
                return this.devAddressField;
            }
            set {
                this.devAddressField = value;
            }
        }
        
        public int ZoneAddress {
            get {
                return this.zoneAddressField;
            }
            set {
                this.zoneAddressField = value;
            }
        }
        
        public int AccessPointId {
            get {
                return this.accessPointIdField;
            }
            set {
                this.accessPointIdField = value;
            }
        }
        
        public string AccessPointName {
            get {
                return this.accessPointNameField;
            }
            set {
                this.accessPointNameField = value;
            }
        }
        
        public int AccessZoneId {
            get {
                return this.accessZoneIdField;
            }
            set {
                this.accessZoneIdField = value;
            }
        }
        
        public int PassMode {
            get {
                return this.passModeField;
            }
            set {
                this.passModeField = value;
            }
        }
        
        public string CardNo {
            get {
                return this.cardNoField;
            }
            set {
                this.cardNoField = value;
            }
        }
        
        public int PersonId {
            get {
                return this.personIdField;
            }
            set {
                this.personIdField = value;
            }
        }
        
        public string LastName {
            get {
                return this.lastNameField;
            }
            set {
                this.lastNameField = value;
            }
        }
        
        public string FirstName {
            get {
                return this.firstNameField;
            }
            set {
                this.firstNameField = value;
            }
        }
        
        public string MiddleName {
            get {
                return this.middleNameField;
            }
            set {
                this.middleNameField = value;
            }
        }
        
        public System.DateTime BirthDate {
            get {
                return this.birthDateField;
            }
            set {
                this.birthDateField = value;
            }
        }
        
        public string TabNum {
            get {
                return this.tabNumField;
            }
            set {
                this.tabNumField = value;
            }
        }
        
        public int ItemId {
            get {
                return this.itemIdField;
            }
            set {
                this.itemIdField = value;
            }
        }
        
        public string ItemType {
            get {
                return this.itemTypeField;
            }
            set {
                this.itemTypeField = value;
            }
        }
        
        public int SectionId {
            get {
                return this.sectionIdField;
            }
            set {
                this.sectionIdField = value;
            }
        }
        
        public int ReaderId {
            get {
                return this.readerIdField;
            }
            set {
                this.readerIdField = value;
            }
        }
        
        public TEventAccessFlags AccessFlags {
            get {
                return this.accessFlagsField;
            }
            set {
                this.accessFlagsField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TOperationResultEvents {
        private bool successField;
        
        private TServiceError serviceErrorField;
        
        private TEvent[] operationResultField;
        
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        public TServiceError ServiceError {
            get {
                return this.serviceErrorField;
            }
            set {
                this.serviceErrorField = value;
            }
        }
        
        public TEvent[] OperationResult {
            get {
                return this.operationResultField;
            }
            set {
                this.operationResultField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TEventType {
        private int idField;
        private string charIdField;
        private string descriptionField;
        private string categoryField;
        private string hexColorField;
        private bool isAlarmField;
        private string commentsField;
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        public string CharId {
            get {
                return this.charIdField;
            }
            set {
                this.charIdField = value;
            }
        }
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        public string Category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        public string HexColor {
            get {
                return this.hexColorField;
            }
            set {
                this.hexColorField = value;
            }
        }
        public bool IsAlarm {
            get {
                return this.isAlarmField;
            }
            set {
                this.isAlarmField = value;
            }
        }
        public string Comments {
            get {
                return this.commentsField;
            }
            set {
                this.commentsField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.SoapTypeAttribute(Namespace="urn:OrionProIntf")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class TOperationResultEventTypes {
        private bool successField;
        
        private TServiceError serviceErrorField;
        
        private TEventType[] operationResultField;
        
        public bool Success {
            get {
                return this.successField;
            }
            set {
                this.successField = value;
            }
        }
        
        public TServiceError ServiceError {
            get {
                return this.serviceErrorField;
            }
            set {
                this.serviceErrorField = value;
            }
        }
        
        public TEventType[] OperationResult {
            get {
                return this.operationResultField;
            }
            set {
                this.operationResultField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="GetServiceInfo", WrapperNamespace="urn:OrionProIntf-IOrionPro")]
    public partial class GetServiceInfoRequest {
        public GetServiceInfoRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="GetServiceInfoResponse", WrapperNamespace="urn:OrionProIntf-IOrionPro")]
    public partial class GetServiceInfoResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public TOperationResultServiceInfo @return;

        public GetServiceInfoResponse() {
        }
        
        public GetServiceInfoResponse(TOperationResultServiceInfo @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="GetEventTypes", WrapperNamespace="urn:OrionProIntf-IOrionPro")]
    public partial class GetEventTypesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string Token;
        
        public GetEventTypesRequest() {
        }
        
        public GetEventTypesRequest(string Token) {
            this.Token = Token;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="GetEventTypesResponse", WrapperNamespace="urn:OrionProIntf-IOrionPro")]
    public partial class GetEventTypesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public TOperationResultEventTypes @return;
        
        public GetEventTypesResponse() {
        }
        
        public GetEventTypesResponse(TOperationResultEventTypes @return) {
            this.@return = @return;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="GetEvents", WrapperNamespace="urn:OrionProIntf-IOrionPro")]
    public partial class GetEventsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public System.DateTime BeginTime;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public System.DateTime EndTime;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public TEventType[] EventTypes;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public int Offset;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=4)]
        public int Count;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=5)]
        public TPersonData[] Persons;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=6)]
        public TEntryPoint[] EntryPoints;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=7)]
        public TSection[] Sections;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=8)]
        public TSectionsGroup[] SectionsGroups;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=9)]
        public string Token;
        
        public GetEventsRequest() {
        }
        
        public GetEventsRequest(System.DateTime BeginTime, System.DateTime EndTime, TEventType[] EventTypes, int Offset, int Count, TPersonData[] Persons, TEntryPoint[] EntryPoints, TSection[] Sections, TSectionsGroup[] SectionsGroups, string Token) {
            this.BeginTime = BeginTime;
            this.EndTime = EndTime;
            this.EventTypes = EventTypes;
            this.Offset = Offset;
            this.Count = Count;
            this.Persons = Persons;
            this.EntryPoints = EntryPoints;
            this.Sections = Sections;
            this.SectionsGroups = SectionsGroups;
            this.Token = Token;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="GetEventsResponse", WrapperNamespace="urn:OrionProIntf-IOrionPro")]
    public partial class GetEventsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public TOperationResultEvents @return;
        
        public GetEventsResponse() {
        }
        
        public GetEventsResponse(TOperationResultEvents @return) {
            this.@return = @return;
        }
    }
}
