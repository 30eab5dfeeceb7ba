namespace CalraTec {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.ACS" +
        ".Employees")]
    public class EmployeesFilter {
        
        private string[] accessLevelsIdsField;
        
        private string[] cardTypesIdsField;
        
        private string firstNameContainsField;
        
        private bool isFirstNameSignedField;
        
        private bool isFirstNameSignedFieldSpecified;
        
        private bool isFirstNameUnsignedField;
        
        private bool isFirstNameUnsignedFieldSpecified;
        
        private bool isKeyCardTypeUnsignedField;
        
        private bool isKeyCardTypeUnsignedFieldSpecified;
        
        private bool isKeyNotValidField;
        
        private bool isKeyNotValidFieldSpecified;
        
        private bool isKeyNumberField;
        
        private bool isKeyNumberFieldSpecified;
        
        private System.Nullable<bool> isKeySiteCodeField;
        
        private bool isKeySiteCodeFieldSpecified;
        
        private bool isKeyUnsignedField;
        
        private bool isKeyUnsignedFieldSpecified;
        
        private bool isKeyValidField;
        
        private bool isKeyValidFieldSpecified;
        
        private bool isLastNameSignedField;
        
        private bool isLastNameSignedFieldSpecified;
        
        private bool isLastNameUnsignedField;
        
        private bool isLastNameUnsignedFieldSpecified;
        
        private bool isLockField;
        
        private bool isLockFieldSpecified;
        
        private bool isSecondNameSignedField;
        
        private bool isSecondNameSignedFieldSpecified;
        
        private bool isSecondNameUnsignedField;
        
        private bool isSecondNameUnsignedFieldSpecified;
        
        private bool isShowEmptyAccessLevlsField;
        
        private bool isShowEmptyAccessLevlsFieldSpecified;
        
        private bool isTabNumberSignedField;
        
        private bool isTabNumberSignedFieldSpecified;
        
        private bool isTabNumberUnsignedField;
        
        private bool isTabNumberUnsignedFieldSpecified;
        
        private bool isUnlockField;
        
        private bool isUnlockFieldSpecified;
        
        private System.Nullable<short> keyAfterSiteCodeField;
        
        private bool keyAfterSiteCodeFieldSpecified;
        
        private string keyCommentContainsField;
        
        private System.Nullable<long> keyNumberField;
        
        private bool keyNumberFieldSpecified;
        
        private System.Nullable<int> keySiteCodeField;
        
        private bool keySiteCodeFieldSpecified;
        
        private string lastNameContainsField;
        
        private string secondNameContainsField;
        
        private string tabNumberContainsField;
        
        private string tabNumberEqualsField;
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=0, IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("guid", Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        public string[] AccessLevelsIds {
            get {
                return this.accessLevelsIdsField;
            }
            set {
                this.accessLevelsIdsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=1, IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("guid", Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        public string[] CardTypesIds {
            get {
                return this.cardTypesIdsField;
            }
            set {
                this.cardTypesIdsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2, IsNullable=true)]
        public string FirstNameContains {
            get {
                return this.firstNameContainsField;
            }
            set {
                this.firstNameContainsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool IsFirstNameSigned {
            get {
                return this.isFirstNameSignedField;
            }
            set {
                this.isFirstNameSignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsFirstNameSignedSpecified {
            get {
                return this.isFirstNameSignedFieldSpecified;
            }
            set {
                this.isFirstNameSignedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool IsFirstNameUnsigned {
            get {
                return this.isFirstNameUnsignedField;
            }
            set {
                this.isFirstNameUnsignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsFirstNameUnsignedSpecified {
            get {
                return this.isFirstNameUnsignedFieldSpecified;
            }
            set {
                this.isFirstNameUnsignedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool IsKeyCardTypeUnsigned {
            get {
                return this.isKeyCardTypeUnsignedField;
            }
            set {
                this.isKeyCardTypeUnsignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsKeyCardTypeUnsignedSpecified {
            get {
                return this.isKeyCardTypeUnsignedFieldSpecified;
            }
            set {
                this.isKeyCardTypeUnsignedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool IsKeyNotValid {
            get {
                return this.isKeyNotValidField;
            }
            set {
                this.isKeyNotValidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsKeyNotValidSpecified {
            get {
                return this.isKeyNotValidFieldSpecified;
            }
            set {
                this.isKeyNotValidFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public bool IsKeyNumber {
            get {
                return this.isKeyNumberField;
            }
            set {
                this.isKeyNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsKeyNumberSpecified {
            get {
                return this.isKeyNumberFieldSpecified;
            }
            set {
                this.isKeyNumberFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8, IsNullable=true)]
        public System.Nullable<bool> IsKeySiteCode {
            get {
                return this.isKeySiteCodeField;
            }
            set {
                this.isKeySiteCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsKeySiteCodeSpecified {
            get {
                return this.isKeySiteCodeFieldSpecified;
            }
            set {
                this.isKeySiteCodeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public bool IsKeyUnsigned {
            get {
                return this.isKeyUnsignedField;
            }
            set {
                this.isKeyUnsignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsKeyUnsignedSpecified {
            get {
                return this.isKeyUnsignedFieldSpecified;
            }
            set {
                this.isKeyUnsignedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public bool IsKeyValid {
            get {
                return this.isKeyValidField;
            }
            set {
                this.isKeyValidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsKeyValidSpecified {
            get {
                return this.isKeyValidFieldSpecified;
            }
            set {
                this.isKeyValidFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public bool IsLastNameSigned {
            get {
                return this.isLastNameSignedField;
            }
            set {
                this.isLastNameSignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsLastNameSignedSpecified {
            get {
                return this.isLastNameSignedFieldSpecified;
            }
            set {
                this.isLastNameSignedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public bool IsLastNameUnsigned {
            get {
                return this.isLastNameUnsignedField;
            }
            set {
                this.isLastNameUnsignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsLastNameUnsignedSpecified {
            get {
                return this.isLastNameUnsignedFieldSpecified;
            }
            set {
                this.isLastNameUnsignedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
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
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public bool IsSecondNameSigned {
            get {
                return this.isSecondNameSignedField;
            }
            set {
                this.isSecondNameSignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsSecondNameSignedSpecified {
            get {
                return this.isSecondNameSignedFieldSpecified;
            }
            set {
                this.isSecondNameSignedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=15)]
        public bool IsSecondNameUnsigned {
            get {
                return this.isSecondNameUnsignedField;
            }
            set {
                this.isSecondNameUnsignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsSecondNameUnsignedSpecified {
            get {
                return this.isSecondNameUnsignedFieldSpecified;
            }
            set {
                this.isSecondNameUnsignedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=16)]
        public bool IsShowEmptyAccessLevls {
            get {
                return this.isShowEmptyAccessLevlsField;
            }
            set {
                this.isShowEmptyAccessLevlsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsShowEmptyAccessLevlsSpecified {
            get {
                return this.isShowEmptyAccessLevlsFieldSpecified;
            }
            set {
                this.isShowEmptyAccessLevlsFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=17)]
        public bool IsTabNumberSigned {
            get {
                return this.isTabNumberSignedField;
            }
            set {
                this.isTabNumberSignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsTabNumberSignedSpecified {
            get {
                return this.isTabNumberSignedFieldSpecified;
            }
            set {
                this.isTabNumberSignedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=18)]
        public bool IsTabNumberUnsigned {
            get {
                return this.isTabNumberUnsignedField;
            }
            set {
                this.isTabNumberUnsignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsTabNumberUnsignedSpecified {
            get {
                return this.isTabNumberUnsignedFieldSpecified;
            }
            set {
                this.isTabNumberUnsignedFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=19)]
        public bool IsUnlock {
            get {
                return this.isUnlockField;
            }
            set {
                this.isUnlockField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsUnlockSpecified {
            get {
                return this.isUnlockFieldSpecified;
            }
            set {
                this.isUnlockFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=20, IsNullable=true)]
        public System.Nullable<short> KeyAfterSiteCode {
            get {
                return this.keyAfterSiteCodeField;
            }
            set {
                this.keyAfterSiteCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeyAfterSiteCodeSpecified {
            get {
                return this.keyAfterSiteCodeFieldSpecified;
            }
            set {
                this.keyAfterSiteCodeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=21, IsNullable=true)]
        public string KeyCommentContains {
            get {
                return this.keyCommentContainsField;
            }
            set {
                this.keyCommentContainsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=22, IsNullable=true)]
        public System.Nullable<long> KeyNumber {
            get {
                return this.keyNumberField;
            }
            set {
                this.keyNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeyNumberSpecified {
            get {
                return this.keyNumberFieldSpecified;
            }
            set {
                this.keyNumberFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=23, IsNullable=true)]
        public System.Nullable<int> KeySiteCode {
            get {
                return this.keySiteCodeField;
            }
            set {
                this.keySiteCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool KeySiteCodeSpecified {
            get {
                return this.keySiteCodeFieldSpecified;
            }
            set {
                this.keySiteCodeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=24, IsNullable=true)]
        public string LastNameContains {
            get {
                return this.lastNameContainsField;
            }
            set {
                this.lastNameContainsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=25, IsNullable=true)]
        public string SecondNameContains {
            get {
                return this.secondNameContainsField;
            }
            set {
                this.secondNameContainsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=26, IsNullable=true)]
        public string TabNumberContains {
            get {
                return this.tabNumberContainsField;
            }
            set {
                this.tabNumberContainsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=27, IsNullable=true)]
        public string TabNumberEquals {
            get {
                return this.tabNumberEqualsField;
            }
            set {
                this.tabNumberEqualsField = value;
            }
        }
    }
}

namespace CalraTec {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity")]
    public class License {
        
        private string elementIDField;
        
        private string elementNameField;
        
        private string moduleIDField;
        
        private string moduleNameField;
        
        private string valueField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0, IsNullable=true)]
        public string ElementID {
            get {
                return this.elementIDField;
            }
            set {
                this.elementIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1, IsNullable=true)]
        public string ElementName {
            get {
                return this.elementNameField;
            }
            set {
                this.elementNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2, IsNullable=true)]
        public string ModuleID {
            get {
                return this.moduleIDField;
            }
            set {
                this.moduleIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3, IsNullable=true)]
        public string ModuleName {
            get {
                return this.moduleNameField;
            }
            set {
                this.moduleNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4, IsNullable=true)]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
}

namespace CalraTec {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.React" +
        "ion")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ReactionEventsFromDevicesSlimInfo))]
    public class ReactionEventsFromDevicesSaveData {
        
        private bool eventsFromAnyDeviceField;
        
        private bool eventsFromAnyDeviceFieldSpecified;
        
        private bool eventsWithAnyKnownEmployeeField;
        
        private bool eventsWithAnyKnownEmployeeFieldSpecified;
        
        private bool eventsWithAnySubtypeField;
        
        private bool eventsWithAnySubtypeFieldSpecified;
        
        private bool eventsWithUnknownEmployeeField;
        
        private bool eventsWithUnknownEmployeeFieldSpecified;
        
        private string scheduleIdField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool EventsFromAnyDevice {
            get {
                return this.eventsFromAnyDeviceField;
            }
            set {
                this.eventsFromAnyDeviceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EventsFromAnyDeviceSpecified {
            get {
                return this.eventsFromAnyDeviceFieldSpecified;
            }
            set {
                this.eventsFromAnyDeviceFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool EventsWithAnyKnownEmployee {
            get {
                return this.eventsWithAnyKnownEmployeeField;
            }
            set {
                this.eventsWithAnyKnownEmployeeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EventsWithAnyKnownEmployeeSpecified {
            get {
                return this.eventsWithAnyKnownEmployeeFieldSpecified;
            }
            set {
                this.eventsWithAnyKnownEmployeeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool EventsWithAnySubtype {
            get {
                return this.eventsWithAnySubtypeField;
            }
            set {
                this.eventsWithAnySubtypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EventsWithAnySubtypeSpecified {
            get {
                return this.eventsWithAnySubtypeFieldSpecified;
            }
            set {
                this.eventsWithAnySubtypeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool EventsWithUnknownEmployee {
            get {
                return this.eventsWithUnknownEmployeeField;
            }
            set {
                this.eventsWithUnknownEmployeeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EventsWithUnknownEmployeeSpecified {
            get {
                return this.eventsWithUnknownEmployeeFieldSpecified;
            }
            set {
                this.eventsWithUnknownEmployeeFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4, IsNullable=true)]
        public string ScheduleId {
            get {
                return this.scheduleIdField;
            }
            set {
                this.scheduleIdField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.React" +
        "ion")]
    public class ReactionEventsFromDevicesSlimInfo : ReactionEventsFromDevicesSaveData {
        
        private ReactionEventSlimInfo commonDataField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0, IsNullable=true)]
        public ReactionEventSlimInfo CommonData {
            get {
                return this.commonDataField;
            }
            set {
                this.commonDataField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.React" +
        "ion")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ReactionEventSlimInfo))]
    public class ReactionEventSaveData {
        
        private bool isActiveField;
        
        private bool isActiveFieldSpecified;
        
        private string nameField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool IsActive {
            get {
                return this.isActiveField;
            }
            set {
                this.isActiveField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsActiveSpecified {
            get {
                return this.isActiveFieldSpecified;
            }
            set {
                this.isActiveFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1, IsNullable=true)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.React" +
        "ion")]
    public class ReactionEventSlimInfo : ReactionEventSaveData {
        
        private ReactionEventType eventTypeField;
        
        private bool eventTypeFieldSpecified;
        
        private string idField;
        
        private string reactionIdField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public ReactionEventType EventType {
            get {
                return this.eventTypeField;
            }
            set {
                this.eventTypeField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool EventTypeSpecified {
            get {
                return this.eventTypeFieldSpecified;
            }
            set {
                this.eventTypeFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string ReactionId {
            get {
                return this.reactionIdField;
            }
            set {
                this.reactionIdField = value;
            }
        }
    }
}

namespace CalraTec {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Work" +
        "place.RemoteTerminal")]
    public class RemoteTerminalInfo {
        
        private PhotoidentificationPersonalData[] personalDataField;
        
        private PhotoOrder photoContentField;
        
        private WorkZoneSlimInfo[] workZonesField;
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=0, IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entit" +
            "y.ScreenLayout.CellContent.PhotoIdentification")]
        public PhotoidentificationPersonalData[] PersonalData {
            get {
                return this.personalDataField;
            }
            set {
                this.personalDataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1, IsNullable=true)]
        public PhotoOrder PhotoContent {
            get {
                return this.photoContentField;
            }
            set {
                this.photoContentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=2, IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entit" +
            "y.TimeTracking")]
        public WorkZoneSlimInfo[] WorkZones {
            get {
                return this.workZonesField;
            }
            set {
                this.workZonesField = value;
            }
        }
    }
}

namespace CalraTec {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Rep" +
        "ort")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ReportSlimInfo))]
    public class ReportSaveData {
        
        private string additionalField1Field;
        
        private string additionalField2Field;
        
        private string additionalField3Field;
        
        private string companyField;
        
        private string departmentField;
        
        private string descriptionField;
        
        private int filterField;
        
        private bool filterFieldSpecified;
        
        private string identityField;
        
        private bool isShowAllDevicesField;
        
        private bool isShowAllDevicesFieldSpecified;
        
        private bool isShowAllEmployeesField;
        
        private bool isShowAllEmployeesFieldSpecified;
        
        private bool isShowAllEventsField;
        
        private bool isShowAllEventsFieldSpecified;
        
        private bool isShowAllVehiclesField;
        
        private bool isShowAllVehiclesFieldSpecified;
        
        private bool isShowAllWorkZonesField;
        
        private bool isShowAllWorkZonesFieldSpecified;
        
        private bool isShowEventsWithRelatedDataField;
        
        private bool isShowEventsWithRelatedDataFieldSpecified;
        
        private bool isShowRemovedEmployeesField;
        
        private bool isShowRemovedEmployeesFieldSpecified;
        
        private string nameField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0, IsNullable=true)]
        public string AdditionalField1 {
            get {
                return this.additionalField1Field;
            }
            set {
                this.additionalField1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1, IsNullable=true)]
        public string AdditionalField2 {
            get {
                return this.additionalField2Field;
            }
            set {
                this.additionalField2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2, IsNullable=true)]
        public string AdditionalField3 {
            get {
                return this.additionalField3Field;
            }
            set {
                this.additionalField3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3, IsNullable=true)]
        public string Company {
            get {
                return this.companyField;
            }
            set {
                this.companyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4, IsNullable=true)]
        public string Department {
            get {
                return this.departmentField;
            }
            set {
                this.departmentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5, IsNullable=true)]
        public string Description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public int Filter {
            get {
                return this.filterField;
            }
            set {
                this.filterField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FilterSpecified {
            get {
                return this.filterFieldSpecified;
            }
            set {
                this.filterFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7, IsNullable=true)]
        public string Identity {
            get {
                return this.identityField;
            }
            set {
                this.identityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public bool IsShowAllDevices {
            get {
                return this.isShowAllDevicesField;
            }
            set {
                this.isShowAllDevicesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsShowAllDevicesSpecified {
            get {
                return this.isShowAllDevicesFieldSpecified;
            }
            set {
                this.isShowAllDevicesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public bool IsShowAllEmployees {
            get {
                return this.isShowAllEmployeesField;
            }
            set {
                this.isShowAllEmployeesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsShowAllEmployeesSpecified {
            get {
                return this.isShowAllEmployeesFieldSpecified;
            }
            set {
                this.isShowAllEmployeesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public bool IsShowAllEvents {
            get {
                return this.isShowAllEventsField;
            }
            set {
                this.isShowAllEventsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsShowAllEventsSpecified {
            get {
                return this.isShowAllEventsFieldSpecified;
            }
            set {
                this.isShowAllEventsFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public bool IsShowAllVehicles {
            get {
                return this.isShowAllVehiclesField;
            }
            set {
                this.isShowAllVehiclesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsShowAllVehiclesSpecified {
            get {
                return this.isShowAllVehiclesFieldSpecified;
            }
            set {
                this.isShowAllVehiclesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public bool IsShowAllWorkZones {
            get {
                return this.isShowAllWorkZonesField;
            }
            set {
                this.isShowAllWorkZonesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsShowAllWorkZonesSpecified {
            get {
                return this.isShowAllWorkZonesFieldSpecified;
            }
            set {
                this.isShowAllWorkZonesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public bool IsShowEventsWithRelatedData {
            get {
                return this.isShowEventsWithRelatedDataField;
            }
            set {
                this.isShowEventsWithRelatedDataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsShowEventsWithRelatedDataSpecified {
            get {
                return this.isShowEventsWithRelatedDataFieldSpecified;
            }
            set {
                this.isShowEventsWithRelatedDataFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public bool IsShowRemovedEmployees {
            get {
                return this.isShowRemovedEmployeesField;
            }
            set {
                this.isShowRemovedEmployeesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool IsShowRemovedEmployeesSpecified {
            get {
                return this.isShowRemovedEmployeesFieldSpecified;
            }
            set {
                this.isShowRemovedEmployeesFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=15, IsNullable=true)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
    }
}

namespace CalraTec {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("svcutil", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.Entity.Rep" +
        "ort")]
    public class ReportSlimInfo : ReportSaveData {
        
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
