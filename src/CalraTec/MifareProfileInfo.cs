#pragma warning disable 1591

namespace CalraTec {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MifareProfileInfo))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MifareProfileFullInfo))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MifareProfileFullSaveData))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity" +
        ".Mifare")]
    public partial class MifareProfileSaveData {
        
        private SectorAuthentication authenticationModeField;
        
        private bool authenticationModeFieldSpecified;
        
        private string descriptionField;
        
        private string nameField;
        
        private ProfileType profileTypeField;
        
        private bool profileTypeFieldSpecified;
        
        private int sectorNumberField;
        
        private bool sectorNumberFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public SectorAuthentication AuthenticationMode {
            get {
                return this.authenticationModeField;
            }
            set {
                this.authenticationModeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool AuthenticationModeSpecified {
            get {
                return this.authenticationModeFieldSpecified;
            }
            set {
                this.authenticationModeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public ProfileType ProfileType {
            get {
                return this.profileTypeField;
            }
            set {
                this.profileTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ProfileTypeSpecified {
            get {
                return this.profileTypeFieldSpecified;
            }
            set {
                this.profileTypeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public int SectorNumber {
            get {
                return this.sectorNumberField;
            }
            set {
                this.sectorNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SectorNumberSpecified {
            get {
                return this.sectorNumberFieldSpecified;
            }
            set {
                this.sectorNumberFieldSpecified = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(MifareProfileFullInfo))]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity" +
        ".Mifare")]
    public partial class MifareProfileFullSaveData : MifareProfileSaveData {
        
        private AccessBits block1Field;
        
        private BlockData block1DataTypeField;
        
        private bool block1DataTypeFieldSpecified;
        
        private AccessBits block2Field;
        
        private BlockData block2DataTypeField;
        
        private bool block2DataTypeFieldSpecified;
        
        private AccessBits block3Field;
        
        private BlockData block3DataTypeField;
        
        private bool block3DataTypeFieldSpecified;
        
        private string cardConfigurationKeyField;
        
        private string cardMasterKeyField;
        
        private bool classicEmissionModeField;
        
        private bool classicEmissionModeFieldSpecified;
        
        private bool classicEmissionTypeKeyField;
        
        private bool classicEmissionTypeKeyFieldSpecified;
        
        private string classicKeyAField;
        
        private string classicKeyBField;
        
        private bool classikControllerTypeKeyField;
        
        private bool classikControllerTypeKeyFieldSpecified;
        
        private bool isUsePlusKeyAField;
        
        private bool isUsePlusKeyAFieldSpecified;
        
        private AccessBits keyBlockField;
        
        private string level2SwitchKeyField;
        
        private string level3SwitchKeyField;
        
        private bool plusControllerTypeKeyField;
        
        private bool plusControllerTypeKeyFieldSpecified;
        
        private bool plusEmissionModeField;
        
        private bool plusEmissionModeFieldSpecified;
        
        private EmissionProtectionLevel plusEmissionProtectionLevelField;
        
        private bool plusEmissionProtectionLevelFieldSpecified;
        
        private bool plusEmissionTypeKeyField;
        
        private bool plusEmissionTypeKeyFieldSpecified;
        
        private string plusKeyAField;
        
        private string plusKeyBField;
        
        private string sl1CardAuthenticationKeyField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public AccessBits Block1 {
            get {
                return this.block1Field;
            }
            set {
                this.block1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public BlockData Block1DataType {
            get {
                return this.block1DataTypeField;
            }
            set {
                this.block1DataTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Block1DataTypeSpecified {
            get {
                return this.block1DataTypeFieldSpecified;
            }
            set {
                this.block1DataTypeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public AccessBits Block2 {
            get {
                return this.block2Field;
            }
            set {
                this.block2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public BlockData Block2DataType {
            get {
                return this.block2DataTypeField;
            }
            set {
                this.block2DataTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Block2DataTypeSpecified {
            get {
                return this.block2DataTypeFieldSpecified;
            }
            set {
                this.block2DataTypeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=4)]
        public AccessBits Block3 {
            get {
                return this.block3Field;
            }
            set {
                this.block3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public BlockData Block3DataType {
            get {
                return this.block3DataTypeField;
            }
            set {
                this.block3DataTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool Block3DataTypeSpecified {
            get {
                return this.block3DataTypeFieldSpecified;
            }
            set {
                this.block3DataTypeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=6)]
        public string CardConfigurationKey {
            get {
                return this.cardConfigurationKeyField;
            }
            set {
                this.cardConfigurationKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=7)]
        public string CardMasterKey {
            get {
                return this.cardMasterKeyField;
            }
            set {
                this.cardMasterKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public bool ClassicEmissionMode {
            get {
                return this.classicEmissionModeField;
            }
            set {
                this.classicEmissionModeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClassicEmissionModeSpecified {
            get {
                return this.classicEmissionModeFieldSpecified;
            }
            set {
                this.classicEmissionModeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public bool ClassicEmissionTypeKey {
            get {
                return this.classicEmissionTypeKeyField;
            }
            set {
                this.classicEmissionTypeKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClassicEmissionTypeKeySpecified {
            get {
                return this.classicEmissionTypeKeyFieldSpecified;
            }
            set {
                this.classicEmissionTypeKeyFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=10)]
        public string ClassicKeyA {
            get {
                return this.classicKeyAField;
            }
            set {
                this.classicKeyAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=11)]
        public string ClassicKeyB {
            get {
                return this.classicKeyBField;
            }
            set {
                this.classicKeyBField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public bool ClassikControllerTypeKey {
            get {
                return this.classikControllerTypeKeyField;
            }
            set {
                this.classikControllerTypeKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool ClassikControllerTypeKeySpecified {
            get {
                return this.classikControllerTypeKeyFieldSpecified;
            }
            set {
                this.classikControllerTypeKeyFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public bool IsUsePlusKeyA {
            get {
                return this.isUsePlusKeyAField;
            }
            set {
                this.isUsePlusKeyAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsUsePlusKeyASpecified {
            get {
                return this.isUsePlusKeyAFieldSpecified;
            }
            set {
                this.isUsePlusKeyAFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=14)]
        public AccessBits KeyBlock {
            get {
                return this.keyBlockField;
            }
            set {
                this.keyBlockField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=15)]
        public string Level2SwitchKey {
            get {
                return this.level2SwitchKeyField;
            }
            set {
                this.level2SwitchKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=16)]
        public string Level3SwitchKey {
            get {
                return this.level3SwitchKeyField;
            }
            set {
                this.level3SwitchKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
        public bool PlusControllerTypeKey {
            get {
                return this.plusControllerTypeKeyField;
            }
            set {
                this.plusControllerTypeKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PlusControllerTypeKeySpecified {
            get {
                return this.plusControllerTypeKeyFieldSpecified;
            }
            set {
                this.plusControllerTypeKeyFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=18)]
        public bool PlusEmissionMode {
            get {
                return this.plusEmissionModeField;
            }
            set {
                this.plusEmissionModeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PlusEmissionModeSpecified {
            get {
                return this.plusEmissionModeFieldSpecified;
            }
            set {
                this.plusEmissionModeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=19)]
        public EmissionProtectionLevel PlusEmissionProtectionLevel {
            get {
                return this.plusEmissionProtectionLevelField;
            }
            set {
                this.plusEmissionProtectionLevelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PlusEmissionProtectionLevelSpecified {
            get {
                return this.plusEmissionProtectionLevelFieldSpecified;
            }
            set {
                this.plusEmissionProtectionLevelFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=20)]
        public bool PlusEmissionTypeKey {
            get {
                return this.plusEmissionTypeKeyField;
            }
            set {
                this.plusEmissionTypeKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool PlusEmissionTypeKeySpecified {
            get {
                return this.plusEmissionTypeKeyFieldSpecified;
            }
            set {
                this.plusEmissionTypeKeyFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=21)]
        public string PlusKeyA {
            get {
                return this.plusKeyAField;
            }
            set {
                this.plusKeyAField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=22)]
        public string PlusKeyB {
            get {
                return this.plusKeyBField;
            }
            set {
                this.plusKeyBField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=23)]
        public string Sl1CardAuthenticationKey {
            get {
                return this.sl1CardAuthenticationKeyField;
            }
            set {
                this.sl1CardAuthenticationKeyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity" +
        ".Mifare")]
    public partial class MifareProfileFullInfo : MifareProfileFullSaveData {
        private string idField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Id {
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity" +
        ".Mifare")]
    public partial class MifareProfileInfo : MifareProfileSaveData {
        private string idField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
}

#pragma warning restore 1591
