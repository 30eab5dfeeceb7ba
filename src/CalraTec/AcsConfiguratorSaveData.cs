namespace CalraTec {
    using System.Xml.Serialization;
    using SyteLin.BeltaNo.DAL.Entities.Entity.Workplace;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(AcsConfiguratorInfo))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity" +
        ".Workplace")]
    public partial class AcsConfiguratorSaveData {
        
        private PhotoOrder driverLicensePhotoField;
        
        private PhotoOrder foreignPassportPhotoField;
        
        private bool isShowPinCodeField;
        
        private bool isShowPinCodeFieldSpecified;
        
        private PhotoOrder passportPhotoField;
        
        private System.Nullable<DocumentType> useDefaultFIODocumentTypeField;
        
        private bool useDefaultFIODocumentTypeFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public PhotoOrder DriverLicensePhoto {
            get {
                return this.driverLicensePhotoField;
            }
            set {
                this.driverLicensePhotoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public PhotoOrder ForeignPassportPhoto {
            get {
                return this.foreignPassportPhotoField;
            }
            set {
                this.foreignPassportPhotoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool IsShowPinCode {
            get {
                return this.isShowPinCodeField;
            }
            set {
                this.isShowPinCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsShowPinCodeSpecified {
            get {
                return this.isShowPinCodeFieldSpecified;
            }
            set {
                this.isShowPinCodeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public PhotoOrder PassportPhoto {
            get {
                return this.passportPhotoField;
            }
            set {
                this.passportPhotoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public System.Nullable<DocumentType> UseDefaultFIODocumentType {
            get {
                return this.useDefaultFIODocumentTypeField;
            }
            set {
                this.useDefaultFIODocumentTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UseDefaultFIODocumentTypeSpecified {
            get {
                return this.useDefaultFIODocumentTypeFieldSpecified;
            }
            set {
                this.useDefaultFIODocumentTypeFieldSpecified = value;
            }
        }
    }
}
