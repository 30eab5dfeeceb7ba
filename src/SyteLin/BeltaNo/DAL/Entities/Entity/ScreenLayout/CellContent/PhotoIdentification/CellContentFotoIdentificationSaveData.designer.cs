namespace SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CellContentFotoIdentificationSaveData", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.ScreenLayout.CellContent.PhotoIdentification")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification.CellContentFotoIdentificationInfo))]
    public partial class CellContentFotoIdentificationSaveData : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.Nullable<System.Guid> AccessPointDriverIdField;
        
        private int AutoAllowEntryTimeField;
        
        private int AutoAllowExitTimeField;
        
        private System.Nullable<System.Guid> ColorFieldIDField;
        
        private System.Nullable<int> DecisionHotKeyField;
        
        private System.Nullable<int> DecisionHotKeyCancelField;
        
        private System.Nullable<int> DecisionHotKeyModifierField;
        
        private System.Nullable<int> DecisionHotKeyModifierCancelField;
        
        private bool EnableOperatorDecisionEntryStateField;
        
        private bool EnableOperatorDecisionExitStateField;
        
        private bool EnableOperatorReactionTimeEntryField;
        
        private bool EnableOperatorReactionTimeExitField;
        
        private int HidePhotoAfterTimeField;
        
        private bool IsAutoAllowEntryField;
        
        private bool IsAutoAllowExitField;
        
        private bool IsHidePhotoAfterTimeField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification.PhotoidentificationPersonalData[] PersonalDataField;
        
        private System.Nullable<System.Guid> PhotoContentIdField;
        
        private bool ShowOnOffButtonEnterPermitModeField;
        
        private bool ShowOnOffButtonExitPermitModeField;
        
        private bool ShowPersonalDataField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification.ShowPreviousVisitorMode ShowPreviousVisitorModeField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> AccessPointDriverId {
            get {
                return this.AccessPointDriverIdField;
            }
            set {
                this.AccessPointDriverIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AutoAllowEntryTime {
            get {
                return this.AutoAllowEntryTimeField;
            }
            set {
                this.AutoAllowEntryTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int AutoAllowExitTime {
            get {
                return this.AutoAllowExitTimeField;
            }
            set {
                this.AutoAllowExitTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> ColorFieldID {
            get {
                return this.ColorFieldIDField;
            }
            set {
                this.ColorFieldIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> DecisionHotKey {
            get {
                return this.DecisionHotKeyField;
            }
            set {
                this.DecisionHotKeyField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> DecisionHotKeyCancel {
            get {
                return this.DecisionHotKeyCancelField;
            }
            set {
                this.DecisionHotKeyCancelField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> DecisionHotKeyModifier {
            get {
                return this.DecisionHotKeyModifierField;
            }
            set {
                this.DecisionHotKeyModifierField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> DecisionHotKeyModifierCancel {
            get {
                return this.DecisionHotKeyModifierCancelField;
            }
            set {
                this.DecisionHotKeyModifierCancelField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool EnableOperatorDecisionEntryState {
            get {
                return this.EnableOperatorDecisionEntryStateField;
            }
            set {
                this.EnableOperatorDecisionEntryStateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool EnableOperatorDecisionExitState {
            get {
                return this.EnableOperatorDecisionExitStateField;
            }
            set {
                this.EnableOperatorDecisionExitStateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool EnableOperatorReactionTimeEntry {
            get {
                return this.EnableOperatorReactionTimeEntryField;
            }
            set {
                this.EnableOperatorReactionTimeEntryField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool EnableOperatorReactionTimeExit {
            get {
                return this.EnableOperatorReactionTimeExitField;
            }
            set {
                this.EnableOperatorReactionTimeExitField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int HidePhotoAfterTime {
            get {
                return this.HidePhotoAfterTimeField;
            }
            set {
                this.HidePhotoAfterTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsAutoAllowEntry {
            get {
                return this.IsAutoAllowEntryField;
            }
            set {
                this.IsAutoAllowEntryField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsAutoAllowExit {
            get {
                return this.IsAutoAllowExitField;
            }
            set {
                this.IsAutoAllowExitField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsHidePhotoAfterTime {
            get {
                return this.IsHidePhotoAfterTimeField;
            }
            set {
                this.IsHidePhotoAfterTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification.PhotoidentificationPersonalData[] PersonalData {
            get {
                return this.PersonalDataField;
            }
            set {
                this.PersonalDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.Guid> PhotoContentId {
            get {
                return this.PhotoContentIdField;
            }
            set {
                this.PhotoContentIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ShowOnOffButtonEnterPermitMode {
            get {
                return this.ShowOnOffButtonEnterPermitModeField;
            }
            set {
                this.ShowOnOffButtonEnterPermitModeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ShowOnOffButtonExitPermitMode {
            get {
                return this.ShowOnOffButtonExitPermitModeField;
            }
            set {
                this.ShowOnOffButtonExitPermitModeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool ShowPersonalData {
            get {
                return this.ShowPersonalDataField;
            }
            set {
                this.ShowPersonalDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification.ShowPreviousVisitorMode ShowPreviousVisitorMode {
            get {
                return this.ShowPreviousVisitorModeField;
            }
            set {
                this.ShowPreviousVisitorModeField = value;
            }
        }
    }
}
