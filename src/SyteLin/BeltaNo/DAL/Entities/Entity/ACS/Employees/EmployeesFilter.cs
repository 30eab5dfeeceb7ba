namespace SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Employees {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="EmployeesFilter", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.ACS.Employees")]
    public class EmployeesFilter : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.Guid[] AccessLevelsIdsField;
        
        private System.Guid[] CardTypesIdsField;
        
        private string FirstNameContainsField;
        
        private bool IsFirstNameSignedField;
        
        private bool IsFirstNameUnsignedField;
        
        private bool IsKeyCardTypeUnsignedField;
        
        private bool IsKeyNotValidField;
        
        private bool IsKeyNumberField;
        
        private System.Nullable<bool> IsKeySiteCodeField;
        
        private bool IsKeyUnsignedField;
        
        private bool IsKeyValidField;
        
        private bool IsLastNameSignedField;
        
        private bool IsLastNameUnsignedField;
        
        private bool IsLockField;
        
        private bool IsSecondNameSignedField;
        
        private bool IsSecondNameUnsignedField;
        
        private bool IsShowEmptyAccessLevlsField;
        
        private bool IsTabNumberSignedField;
        
        private bool IsTabNumberUnsignedField;
        
        private bool IsUnlockField;
        
        private System.Nullable<short> KeyAfterSiteCodeField;
        
        private string KeyCommentContainsField;
        
        private System.Nullable<long> KeyNumberField;
        
        private System.Nullable<int> KeySiteCodeField;
        
        private string LastNameContainsField;
        
        private string SecondNameContainsField;
        
        private string TabNumberContainsField;
        
        private string TabNumberEqualsField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid[] AccessLevelsIds {
            get {
                return this.AccessLevelsIdsField;
            }
            set {
                this.AccessLevelsIdsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid[] CardTypesIds {
            get {
                return this.CardTypesIdsField;
            }
            set {
                this.CardTypesIdsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FirstNameContains {
            get {
                return this.FirstNameContainsField;
            }
            set {
                this.FirstNameContainsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsFirstNameSigned {
            get {
                return this.IsFirstNameSignedField;
            }
            set {
                this.IsFirstNameSignedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsFirstNameUnsigned {
            get {
                return this.IsFirstNameUnsignedField;
            }
            set {
                this.IsFirstNameUnsignedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsKeyCardTypeUnsigned {
            get {
                return this.IsKeyCardTypeUnsignedField;
            }
            set {
                this.IsKeyCardTypeUnsignedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsKeyNotValid {
            get {
                return this.IsKeyNotValidField;
            }
            set {
                this.IsKeyNotValidField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsKeyNumber {
            get {
                return this.IsKeyNumberField;
            }
            set {
                this.IsKeyNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<bool> IsKeySiteCode {
            get {
                return this.IsKeySiteCodeField;
            }
            set {
                this.IsKeySiteCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsKeyUnsigned {
            get {
                return this.IsKeyUnsignedField;
            }
            set {
                this.IsKeyUnsignedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsKeyValid {
            get {
                return this.IsKeyValidField;
            }
            set {
                this.IsKeyValidField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsLastNameSigned {
            get {
                return this.IsLastNameSignedField;
            }
            set {
                this.IsLastNameSignedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsLastNameUnsigned {
            get {
                return this.IsLastNameUnsignedField;
            }
            set {
                this.IsLastNameUnsignedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsLock {
            get {
                return this.IsLockField;
            }
            set {
                this.IsLockField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsSecondNameSigned {
            get {
                return this.IsSecondNameSignedField;
            }
            set {
                this.IsSecondNameSignedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsSecondNameUnsigned {
            get {
                return this.IsSecondNameUnsignedField;
            }
            set {
                this.IsSecondNameUnsignedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsShowEmptyAccessLevls {
            get {
                return this.IsShowEmptyAccessLevlsField;
            }
            set {
                this.IsShowEmptyAccessLevlsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsTabNumberSigned {
            get {
                return this.IsTabNumberSignedField;
            }
            set {
                this.IsTabNumberSignedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsTabNumberUnsigned {
            get {
                return this.IsTabNumberUnsignedField;
            }
            set {
                this.IsTabNumberUnsignedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsUnlock {
            get {
                return this.IsUnlockField;
            }
            set {
                this.IsUnlockField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<short> KeyAfterSiteCode {
            get {
                return this.KeyAfterSiteCodeField;
            }
            set {
                this.KeyAfterSiteCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string KeyCommentContains {
            get {
                return this.KeyCommentContainsField;
            }
            set {
                this.KeyCommentContainsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<long> KeyNumber {
            get {
                return this.KeyNumberField;
            }
            set {
                this.KeyNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> KeySiteCode {
            get {
                return this.KeySiteCodeField;
            }
            set {
                this.KeySiteCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string LastNameContains {
            get {
                return this.LastNameContainsField;
            }
            set {
                this.LastNameContainsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SecondNameContains {
            get {
                return this.SecondNameContainsField;
            }
            set {
                this.SecondNameContainsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TabNumberContains {
            get {
                return this.TabNumberContainsField;
            }
            set {
                this.TabNumberContainsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string TabNumberEquals {
            get {
                return this.TabNumberEqualsField;
            }
            set {
                this.TabNumberEqualsField = value;
            }
        }
    }
}
