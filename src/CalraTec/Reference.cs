namespace CalraTec {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity."+
        "IncidentDictionaries")]
    public partial class FirebirdIncidentEventsResult : object {
        
        private string ApartmField;
        
        private string AreaField;
        
        private System.Nullable<System.DateTime> BirthDayField;
        
        private bool BirthDayFieldSpecified;
        
        private string CasesField;
        
        private string CityField;
        
        private string CountryField;
        
        private System.Nullable<System.DateTime> DateEventField;
        
        private bool DateEventFieldSpecified;
        
        private string FirmField;
        
        private string HouseField;
        
        private string NameField;
        
        private string NameDocField;
        
        private string NumDocField;
        
        private string PatronomicField;
        
        private string SignificanceField;
        
        private string StreetField;
        
        private string SurnameField;
        
        private string ViolationField;
        
        private string WayOfPlunderField;
        
        private string WayOfPlunderInfoField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string Apartm {
            get {
                return this.ApartmField;
            }
            set {
                this.ApartmField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string Area {
            get {
                return this.AreaField;
            }
            set {
                this.AreaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public System.Nullable<System.DateTime> BirthDay {
            get {
                return this.BirthDayField;
            }
            set {
                this.BirthDayField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BirthDaySpecified {
            get {
                return this.BirthDayFieldSpecified;
            }
            set {
                this.BirthDayFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string Cases {
            get {
                return this.CasesField;
            }
            set {
                this.CasesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string City {
            get {
                return this.CityField;
            }
            set {
                this.CityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string Country {
            get {
                return this.CountryField;
            }
            set {
                this.CountryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public System.Nullable<System.DateTime> DateEvent {
            get {
                return this.DateEventField;
            }
            set {
                this.DateEventField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateEventSpecified {
            get {
                return this.DateEventFieldSpecified;
            }
            set {
                this.DateEventFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string Firm {
            get {
                return this.FirmField;
            }
            set {
                this.FirmField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public string House {
            get {
                return this.HouseField;
            }
            set {
                this.HouseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string NameDoc {
            get {
                return this.NameDocField;
            }
            set {
                this.NameDocField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string NumDoc {
            get {
                return this.NumDocField;
            }
            set {
                this.NumDocField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public string Patronomic {
            get {
                return this.PatronomicField;
            }
            set {
                this.PatronomicField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=13)]
        public string Significance {
            get {
                return this.SignificanceField;
            }
            set {
                this.SignificanceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public string Street {
            get {
                return this.StreetField;
            }
            set {
                this.StreetField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public string Surname {
            get {
                return this.SurnameField;
            }
            set {
                this.SurnameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public string Violation {
            get {
                return this.ViolationField;
            }
            set {
                this.ViolationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=17)]
        public string WayOfPlunder {
            get {
                return this.WayOfPlunderField;
            }
            set {
                this.WayOfPlunderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=18)]
        public string WayOfPlunderInfo {
            get {
                return this.WayOfPlunderInfoField;
            }
            set {
                this.WayOfPlunderInfoField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity."+
        "IncidentDictionaries")]
    public partial class ViolatorFilter : object {
        
        private System.Nullable<System.DateTime> DateOfBirthField;
        
        private bool DateOfBirthFieldSpecified;
        
        private string FirstNameField;
        
        private string IDField;
        
        private string LastNameField;
        
        private string SecondNameField;
        
        private System.Nullable<int> TableNumberField;
        
        private bool TableNumberFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public System.Nullable<System.DateTime> DateOfBirth {
            get {
                return this.DateOfBirthField;
            }
            set {
                this.DateOfBirthField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool DateOfBirthSpecified {
            get {
                return this.DateOfBirthFieldSpecified;
            }
            set {
                this.DateOfBirthFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string FirstName {
            get {
                return this.FirstNameField;
            }
            set {
                this.FirstNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string ID {
            get {
                return this.IDField;
            }
            set {
                this.IDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string LastName {
            get {
                return this.LastNameField;
            }
            set {
                this.LastNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string SecondName {
            get {
                return this.SecondNameField;
            }
            set {
                this.SecondNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public System.Nullable<int> TableNumber {
            get {
                return this.TableNumberField;
            }
            set {
                this.TableNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TableNumberSpecified {
            get {
                return this.TableNumberFieldSpecified;
            }
            set {
                this.TableNumberFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity."+
        "IncidentDictionaries")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TangiblesFullInfo))]
    public partial class TangiblesSaveInfo : object {
        
        private string DescriptionField;
        
        private string MeasureIDField;
        
        private decimal NumberField;
        
        private bool NumberFieldSpecified;
        
        private string NumberAndDateOfReturnField;
        
        private decimal PriceField;
        
        private bool PriceFieldSpecified;
        
        private string TangiblesIDField;
        
        private string WhoTransferedIDField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                this.DescriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string MeasureID {
            get {
                return this.MeasureIDField;
            }
            set {
                this.MeasureIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public decimal Number {
            get {
                return this.NumberField;
            }
            set {
                this.NumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool NumberSpecified {
            get {
                return this.NumberFieldSpecified;
            }
            set {
                this.NumberFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string NumberAndDateOfReturn {
            get {
                return this.NumberAndDateOfReturnField;
            }
            set {
                this.NumberAndDateOfReturnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public decimal Price {
            get {
                return this.PriceField;
            }
            set {
                this.PriceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PriceSpecified {
            get {
                return this.PriceFieldSpecified;
            }
            set {
                this.PriceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string TangiblesID {
            get {
                return this.TangiblesIDField;
            }
            set {
                this.TangiblesIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string WhoTransferedID {
            get {
                return this.WhoTransferedIDField;
            }
            set {
                this.WhoTransferedIDField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity."+
        "IncidentDictionaries")]
    public partial class TangiblesFullInfo : CalraTec.TangiblesSaveInfo {
        
        private string IDField;
        
        private string MeasureNameField;
        
        private string TangiblesNameField;
        
        private string WhoTransferedNameField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string ID {
            get {
                return this.IDField;
            }
            set {
                this.IDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string MeasureName {
            get {
                return this.MeasureNameField;
            }
            set {
                this.MeasureNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string TangiblesName {
            get {
                return this.TangiblesNameField;
            }
            set {
                this.TangiblesNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string WhoTransferedName {
            get {
                return this.WhoTransferedNameField;
            }
            set {
                this.WhoTransferedNameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity."+
        "IncidentDictionaries")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ViolationFullInfo))]
    public partial class ViolationSaveInfo : object {
        
        private string DescriptionField;
        
        private string IDField;
        
        private string NatureIDField;
        
        private string TheftMethodIDField;
        
        private string TypeIDField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                this.DescriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string ID {
            get {
                return this.IDField;
            }
            set {
                this.IDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string NatureID {
            get {
                return this.NatureIDField;
            }
            set {
                this.NatureIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string TheftMethodID {
            get {
                return this.TheftMethodIDField;
            }
            set {
                this.TheftMethodIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string TypeID {
            get {
                return this.TypeIDField;
            }
            set {
                this.TypeIDField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity."+
        "IncidentDictionaries")]
    public partial class ViolationFullInfo : CalraTec.ViolationSaveInfo {
        
        private string EmployeeIDField;
        
        private string NatureNameField;
        
        private string TheftMethodNameField;
        
        private string TypeNameField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string EmployeeID {
            get {
                return this.EmployeeIDField;
            }
            set {
                this.EmployeeIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string NatureName {
            get {
                return this.NatureNameField;
            }
            set {
                this.NatureNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string TheftMethodName {
            get {
                return this.TheftMethodNameField;
            }
            set {
                this.TheftMethodNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string TypeName {
            get {
                return this.TypeNameField;
            }
            set {
                this.TypeNameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity."+
        "IncidentDictionaries")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DocumentFullInfo))]
    public partial class DocumentSaveInfo : object {
        
        private string DocumentNumberField;
        
        private string DocumentTypeIDField;
        
        private string IDField;
        
        private string NumberAndDateOfReturnField;
        
        private string WhoTransferedDocumentIDField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string DocumentNumber {
            get {
                return this.DocumentNumberField;
            }
            set {
                this.DocumentNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string DocumentTypeID {
            get {
                return this.DocumentTypeIDField;
            }
            set {
                this.DocumentTypeIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string ID {
            get {
                return this.IDField;
            }
            set {
                this.IDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string NumberAndDateOfReturn {
            get {
                return this.NumberAndDateOfReturnField;
            }
            set {
                this.NumberAndDateOfReturnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string WhoTransferedDocumentID {
            get {
                return this.WhoTransferedDocumentIDField;
            }
            set {
                this.WhoTransferedDocumentIDField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity."+
        "IncidentDictionaries")]
    public partial class DocumentFullInfo : CalraTec.DocumentSaveInfo {
        
        private string DecisionDocumentTypeNameField;
        
        private string EmployeeIDField;
        
        private string WhoTransferredDecisionDocumentNameField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string DecisionDocumentTypeName {
            get {
                return this.DecisionDocumentTypeNameField;
            }
            set {
                this.DecisionDocumentTypeNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string EmployeeID {
            get {
                return this.EmployeeIDField;
            }
            set {
                this.EmployeeIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string WhoTransferredDecisionDocumentName {
            get {
                return this.WhoTransferredDecisionDocumentNameField;
            }
            set {
                this.WhoTransferredDecisionDocumentNameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity."+
        "IncidentDictionaries")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(DocumentFullForActionInfo))]
    public partial class DocumentForActionSaveInfo : object {
        
        private System.Nullable<System.DateTime> AnswerDateField;
        
        private bool AnswerDateFieldSpecified;
        
        private string AnswerNumberField;
        
        private System.Nullable<System.DateTime> CreateDateField;
        
        private bool CreateDateFieldSpecified;
        
        private string DecisionDocumentTypeIDField;
        
        private string DocumentNumberField;
        
        private string ExtraFinalPunishmentIDField;
        
        private string FinalPunishmentIDField;
        
        private string IDField;
        
        private System.Nullable<System.DateTime> SentDateField;
        
        private bool SentDateFieldSpecified;
        
        private string WhoTransferredDecisionDocumentIDField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public System.Nullable<System.DateTime> AnswerDate {
            get {
                return this.AnswerDateField;
            }
            set {
                this.AnswerDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AnswerDateSpecified {
            get {
                return this.AnswerDateFieldSpecified;
            }
            set {
                this.AnswerDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string AnswerNumber {
            get {
                return this.AnswerNumberField;
            }
            set {
                this.AnswerNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public System.Nullable<System.DateTime> CreateDate {
            get {
                return this.CreateDateField;
            }
            set {
                this.CreateDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CreateDateSpecified {
            get {
                return this.CreateDateFieldSpecified;
            }
            set {
                this.CreateDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string DecisionDocumentTypeID {
            get {
                return this.DecisionDocumentTypeIDField;
            }
            set {
                this.DecisionDocumentTypeIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string DocumentNumber {
            get {
                return this.DocumentNumberField;
            }
            set {
                this.DocumentNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string ExtraFinalPunishmentID {
            get {
                return this.ExtraFinalPunishmentIDField;
            }
            set {
                this.ExtraFinalPunishmentIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string FinalPunishmentID {
            get {
                return this.FinalPunishmentIDField;
            }
            set {
                this.FinalPunishmentIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string ID {
            get {
                return this.IDField;
            }
            set {
                this.IDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public System.Nullable<System.DateTime> SentDate {
            get {
                return this.SentDateField;
            }
            set {
                this.SentDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SentDateSpecified {
            get {
                return this.SentDateFieldSpecified;
            }
            set {
                this.SentDateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string WhoTransferredDecisionDocumentID {
            get {
                return this.WhoTransferredDecisionDocumentIDField;
            }
            set {
                this.WhoTransferredDecisionDocumentIDField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity."+
        "IncidentDictionaries")]
    public partial class DocumentFullForActionInfo : CalraTec.DocumentForActionSaveInfo {
        
        private string DocumentSentNameField;
        
        private string DocumentTypeNameField;
        
        private string EmployeeIDField;
        
        private string ExtraFinalPunishmentNameField;
        
        private string FinalPunishmentNameField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string DocumentSentName {
            get {
                return this.DocumentSentNameField;
            }
            set {
                this.DocumentSentNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string DocumentTypeName {
            get {
                return this.DocumentTypeNameField;
            }
            set {
                this.DocumentTypeNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string EmployeeID {
            get {
                return this.EmployeeIDField;
            }
            set {
                this.EmployeeIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string ExtraFinalPunishmentName {
            get {
                return this.ExtraFinalPunishmentNameField;
            }
            set {
                this.ExtraFinalPunishmentNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public string FinalPunishmentName {
            get {
                return this.FinalPunishmentNameField;
            }
            set {
                this.FinalPunishmentNameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity."+
        "IncidentDictionaries")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ViolatorFullInfo))]
    public partial class ViolatorSaveInfo : object {
        
        private string ActNumberField;
        
        private string CommentField;
        
        private string DescriptionField;
        
        private string DetentionIDField;
        
        private CalraTec.DocumentForActionSaveInfo[] DocumentForActionSaveInfoField;
        
        private CalraTec.DocumentSaveInfo[] DocumentSaveInfoField;
        
        private string EmployeeIDField;
        
        private string OrganizationIDField;
        
        private string PositionIDField;
        
        private string PunishmentIDField;
        
        private string StatusIDField;
        
        private string SubdivisionIDField;
        
        private System.Nullable<int> TabNumberField;
        
        private bool TabNumberFieldSpecified;
        
        private CalraTec.ViolationSaveInfo[] ViolationsSaveInfoField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string ActNumber {
            get {
                return this.ActNumberField;
            }
            set {
                this.ActNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string Comment {
            get {
                return this.CommentField;
            }
            set {
                this.CommentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                this.DescriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string DetentionID {
            get {
                return this.DetentionIDField;
            }
            set {
                this.DetentionIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=4)]
        public CalraTec.DocumentForActionSaveInfo[] DocumentForActionSaveInfo {
            get {
                return this.DocumentForActionSaveInfoField;
            }
            set {
                this.DocumentForActionSaveInfoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=5)]
        public CalraTec.DocumentSaveInfo[] DocumentSaveInfo {
            get {
                return this.DocumentSaveInfoField;
            }
            set {
                this.DocumentSaveInfoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string EmployeeID {
            get {
                return this.EmployeeIDField;
            }
            set {
                this.EmployeeIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string OrganizationID {
            get {
                return this.OrganizationIDField;
            }
            set {
                this.OrganizationIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public string PositionID {
            get {
                return this.PositionIDField;
            }
            set {
                this.PositionIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string PunishmentID {
            get {
                return this.PunishmentIDField;
            }
            set {
                this.PunishmentIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string StatusID {
            get {
                return this.StatusIDField;
            }
            set {
                this.StatusIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string SubdivisionID {
            get {
                return this.SubdivisionIDField;
            }
            set {
                this.SubdivisionIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=12)]
        public System.Nullable<int> TabNumber {
            get {
                return this.TabNumberField;
            }
            set {
                this.TabNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool TabNumberSpecified {
            get {
                return this.TabNumberFieldSpecified;
            }
            set {
                this.TabNumberFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=13)]
        public CalraTec.ViolationSaveInfo[] ViolationsSaveInfo {
            get {
                return this.ViolationsSaveInfoField;
            }
            set {
                this.ViolationsSaveInfoField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity."+
        "IncidentDictionaries")]
    public partial class ViolatorFullInfo : CalraTec.ViolatorSaveInfo {
        
        private CalraTec.AcsEmployeeDocumentsData AcsEmployeeDocumentsDataField;
        
        private global::CalraTec.AcsEmployeeFull AcsEmployeeFullField;
        
        private string DetentionNameField;
        
        private CalraTec.DocumentFullInfo[] DocumentsDataField;
        
        private CalraTec.DocumentFullForActionInfo[] DocumentsForActionDataField;
        
        private string OrganizationNameField;
        
        private string PositionNameField;
        
        private string PunishmentNameField;
        
        private string StatusNameField;
        
        private string SubdivisionNameField;
        
        private CalraTec.ViolationFullInfo[] ViolationsDataField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public CalraTec.AcsEmployeeDocumentsData AcsEmployeeDocumentsData {
            get {
                return this.AcsEmployeeDocumentsDataField;
            }
            set {
                this.AcsEmployeeDocumentsDataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public global::CalraTec.AcsEmployeeFull AcsEmployeeFull {
            get {
                return this.AcsEmployeeFullField;
            }
            set {
                this.AcsEmployeeFullField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string DetentionName {
            get {
                return this.DetentionNameField;
            }
            set {
                this.DetentionNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=3)]
        public CalraTec.DocumentFullInfo[] DocumentsData {
            get {
                return this.DocumentsDataField;
            }
            set {
                this.DocumentsDataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=4)]
        public CalraTec.DocumentFullForActionInfo[] DocumentsForActionData {
            get {
                return this.DocumentsForActionDataField;
            }
            set {
                this.DocumentsForActionDataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=5)]
        public string OrganizationName {
            get {
                return this.OrganizationNameField;
            }
            set {
                this.OrganizationNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string PositionName {
            get {
                return this.PositionNameField;
            }
            set {
                this.PositionNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string PunishmentName {
            get {
                return this.PunishmentNameField;
            }
            set {
                this.PunishmentNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=8)]
        public string StatusName {
            get {
                return this.StatusNameField;
            }
            set {
                this.StatusNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=9)]
        public string SubdivisionName {
            get {
                return this.SubdivisionNameField;
            }
            set {
                this.SubdivisionNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true, Order=10)]
        public CalraTec.ViolationFullInfo[] ViolationsData {
            get {
                return this.ViolationsDataField;
            }
            set {
                this.ViolationsDataField = value;
            }
        }
    }
}
