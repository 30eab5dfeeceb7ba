namespace SyteLin.BeltaNo.DAL.Entities.Entity.UserPass {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="UserPassFullSaveData", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.UserPass")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Entity.UserPass.UserPassFullData))]
    public partial class UserPassFullSaveData : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private byte[] BackgroindImageField;
        
        private byte[] BackgroundColorField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.ScreenScaleMode BackgroundScaleModeField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.UserPass.PassBackgroundType BackgroundTypeField;
        
        private int HeightField;
        
        private bool IsStandartField;
        
        private int StandartHeightField;
        
        private int StandartWidthField;
        
        private int WidthField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] BackgroindImage {
            get {
                return this.BackgroindImageField;
            }
            set {
                this.BackgroindImageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] BackgroundColor {
            get {
                return this.BackgroundColorField;
            }
            set {
                this.BackgroundColorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.ScreenScaleMode BackgroundScaleMode {
            get {
                return this.BackgroundScaleModeField;
            }
            set {
                this.BackgroundScaleModeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.UserPass.PassBackgroundType BackgroundType {
            get {
                return this.BackgroundTypeField;
            }
            set {
                this.BackgroundTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Height {
            get {
                return this.HeightField;
            }
            set {
                this.HeightField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsStandart {
            get {
                return this.IsStandartField;
            }
            set {
                this.IsStandartField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int StandartHeight {
            get {
                return this.StandartHeightField;
            }
            set {
                this.StandartHeightField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int StandartWidth {
            get {
                return this.StandartWidthField;
            }
            set {
                this.StandartWidthField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Width {
            get {
                return this.WidthField;
            }
            set {
                this.WidthField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="UserPassFullData", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.UserPass")]
    public partial class UserPassFullData : SyteLin.BeltaNo.DAL.Entities.Entity.UserPass.UserPassFullSaveData {
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.UserPass.UserPassEditorData[] UserPassEditorsField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.UserPass.UserPassEditorData[] UserPassEditors {
            get {
                return this.UserPassEditorsField;
            }
            set {
                this.UserPassEditorsField = value;
            }
        }
    }
}
