namespace SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries {
    using CalraTec;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ViolatorSaveInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
    "ity.IncidentDictionaries")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ViolatorFullInfo))]
    public class ViolatorSaveInfo : object, System.Runtime.Serialization.IExtensibleDataObject {
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        private string ActNumberField;
        private string CommentField;
        private string DescriptionField;
        private System.Nullable<System.Guid> DetentionIDField;
        private DocumentForActionSaveInfo[] DocumentForActionSaveInfoField;
        private DocumentSaveInfo[] DocumentSaveInfoField;
        private System.Guid EmployeeIDField;
        private System.Nullable<System.Guid> OrganizationIDField;
        private System.Nullable<System.Guid> PositionIDField;
        private System.Nullable<System.Guid> PunishmentIDField;
        private System.Nullable<System.Guid> StatusIDField;
        private System.Nullable<System.Guid> SubdivisionIDField;
        private System.Nullable<int> TabNumberField;
        private ViolationSaveInfo[] ViolationsSaveInfoField;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ActNumber {
            get {
                return this.ActNumberField;
            }
            set {
                this.ActNumberField = value;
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
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                this.DescriptionField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> DetentionID {
            get {
                return this.DetentionIDField;
            }
            set {
                this.DetentionIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DocumentForActionSaveInfo[] DocumentForActionSaveInfo {
            get {
                return this.DocumentForActionSaveInfoField;
            }
            set {
                this.DocumentForActionSaveInfoField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DocumentSaveInfo[] DocumentSaveInfo {
            get {
                return this.DocumentSaveInfoField;
            }
            set {
                this.DocumentSaveInfoField = value;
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
        public System.Nullable<System.Guid> OrganizationID {
            get {
                return this.OrganizationIDField;
            }
            set {
                this.OrganizationIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> PositionID {
            get {
                return this.PositionIDField;
            }
            set {
                this.PositionIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> PunishmentID {
            get {
                return this.PunishmentIDField;
            }
            set {
                this.PunishmentIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> StatusID {
            get {
                return this.StatusIDField;
            }
            set {
                this.StatusIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> SubdivisionID {
            get {
                return this.SubdivisionIDField;
            }
            set {
                this.SubdivisionIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> TabNumber {
            get {
                return this.TabNumberField;
            }
            set {
                this.TabNumberField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ViolationSaveInfo[] ViolationsSaveInfo {
            get {
                return this.ViolationsSaveInfoField;
            }
            set {
                this.ViolationsSaveInfoField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="TangiblesSaveInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
    "ity.IncidentDictionaries")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TangiblesFullInfo))]
    public class TangiblesSaveInfo : object, System.Runtime.Serialization.IExtensibleDataObject {
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        private string DescriptionField;
        private System.Nullable<System.Guid> MeasureIDField;
        private decimal NumberField;
        private string NumberAndDateOfReturnField;
        private decimal PriceField;
        private System.Guid TangiblesIDField;
        private System.Nullable<System.Guid> WhoTransferedIDField;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                this.DescriptionField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> MeasureID {
            get {
                return this.MeasureIDField;
            }
            set {
                this.MeasureIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Number {
            get {
                return this.NumberField;
            }
            set {
                this.NumberField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NumberAndDateOfReturn {
            get {
                return this.NumberAndDateOfReturnField;
            }
            set {
                this.NumberAndDateOfReturnField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Price {
            get {
                return this.PriceField;
            }
            set {
                this.PriceField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid TangiblesID {
            get {
                return this.TangiblesIDField;
            }
            set {
                this.TangiblesIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> WhoTransferedID {
            get {
                return this.WhoTransferedIDField;
            }
            set {
                this.WhoTransferedIDField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ViolatorFullInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
    "ity.IncidentDictionaries")]
    public class ViolatorFullInfo : ViolatorSaveInfo {
        private SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees.AcsEmployeeDocumentsData AcsEmployeeDocumentsDataField;
        private AcsEmployeeFull AcsEmployeeFullField;
        private string DetentionNameField;
        private DocumentFullInfo[] DocumentsDataField;
        private DocumentFullForActionInfo[] DocumentsForActionDataField;
        private string OrganizationNameField;
        private string PositionNameField;
        private string PunishmentNameField;
        private string StatusNameField;
        private string SubdivisionNameField;
        private ViolationFullInfo[] ViolationsDataField;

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
        public string DetentionName {
            get {
                return this.DetentionNameField;
            }
            set {
                this.DetentionNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DocumentFullInfo[] DocumentsData {
            get {
                return this.DocumentsDataField;
            }
            set {
                this.DocumentsDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public DocumentFullForActionInfo[] DocumentsForActionData {
            get {
                return this.DocumentsForActionDataField;
            }
            set {
                this.DocumentsForActionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OrganizationName {
            get {
                return this.OrganizationNameField;
            }
            set {
                this.OrganizationNameField = value;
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
        public string PunishmentName {
            get {
                return this.PunishmentNameField;
            }
            set {
                this.PunishmentNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StatusName {
            get {
                return this.StatusNameField;
            }
            set {
                this.StatusNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SubdivisionName {
            get {
                return this.SubdivisionNameField;
            }
            set {
                this.SubdivisionNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ViolationFullInfo[] ViolationsData {
            get {
                return this.ViolationsDataField;
            }
            set {
                this.ViolationsDataField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DocumentForActionSaveInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
    "ity.IncidentDictionaries")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(DocumentFullForActionInfo))]
    public class DocumentForActionSaveInfo : object, System.Runtime.Serialization.IExtensibleDataObject {
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        private System.Nullable<System.DateTime> AnswerDateField;
        private string AnswerNumberField;
        private System.Nullable<System.DateTime> CreateDateField;
        private System.Nullable<System.Guid> DecisionDocumentTypeIDField;
        private string DocumentNumberField;
        private System.Nullable<System.Guid> ExtraFinalPunishmentIDField;
        private System.Nullable<System.Guid> FinalPunishmentIDField;
        private System.Guid IDField;
        private System.Nullable<System.DateTime> SentDateField;
        private System.Nullable<System.Guid> WhoTransferredDecisionDocumentIDField;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> AnswerDate {
            get {
                return this.AnswerDateField;
            }
            set {
                this.AnswerDateField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AnswerNumber {
            get {
                return this.AnswerNumberField;
            }
            set {
                this.AnswerNumberField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> CreateDate {
            get {
                return this.CreateDateField;
            }
            set {
                this.CreateDateField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> DecisionDocumentTypeID {
            get {
                return this.DecisionDocumentTypeIDField;
            }
            set {
                this.DecisionDocumentTypeIDField = value;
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
        public System.Nullable<System.Guid> ExtraFinalPunishmentID {
            get {
                return this.ExtraFinalPunishmentIDField;
            }
            set {
                this.ExtraFinalPunishmentIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> FinalPunishmentID {
            get {
                return this.FinalPunishmentIDField;
            }
            set {
                this.FinalPunishmentIDField = value;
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
        public System.Nullable<System.DateTime> SentDate {
            get {
                return this.SentDateField;
            }
            set {
                this.SentDateField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> WhoTransferredDecisionDocumentID {
            get {
                return this.WhoTransferredDecisionDocumentIDField;
            }
            set {
                this.WhoTransferredDecisionDocumentIDField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DocumentSaveInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
    "ity.IncidentDictionaries")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(DocumentFullInfo))]
    public class DocumentSaveInfo : object, System.Runtime.Serialization.IExtensibleDataObject {
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        private string DocumentNumberField;
        private System.Nullable<System.Guid> DocumentTypeIDField;
        private System.Guid IDField;
        private string NumberAndDateOfReturnField;
        private System.Nullable<System.Guid> WhoTransferedDocumentIDField;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
        public System.Guid ID {
            get {
                return this.IDField;
            }
            set {
                this.IDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NumberAndDateOfReturn {
            get {
                return this.NumberAndDateOfReturnField;
            }
            set {
                this.NumberAndDateOfReturnField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> WhoTransferedDocumentID {
            get {
                return this.WhoTransferedDocumentIDField;
            }
            set {
                this.WhoTransferedDocumentIDField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ViolationSaveInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
    "ity.IncidentDictionaries")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ViolationFullInfo))]
    public class ViolationSaveInfo : object, System.Runtime.Serialization.IExtensibleDataObject {
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        private string DescriptionField;
        private System.Guid IDField;
        private System.Nullable<System.Guid> NatureIDField;
        private System.Nullable<System.Guid> TheftMethodIDField;
        private System.Nullable<System.Guid> TypeIDField;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                this.DescriptionField = value;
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
        public System.Nullable<System.Guid> NatureID {
            get {
                return this.NatureIDField;
            }
            set {
                this.NatureIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> TheftMethodID {
            get {
                return this.TheftMethodIDField;
            }
            set {
                this.TheftMethodIDField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> TypeID {
            get {
                return this.TypeIDField;
            }
            set {
                this.TypeIDField = value;
            }
        }
    }
}
