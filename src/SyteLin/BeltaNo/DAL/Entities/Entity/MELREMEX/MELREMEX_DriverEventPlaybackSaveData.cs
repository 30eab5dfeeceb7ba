namespace SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX {

    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MELREMEX_DriverEventPlaybackSaveData", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.MELREMEX")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_DriverEventPlaybackSlimInfo))]
    public partial class MELREMEX_DriverEventPlaybackSaveData : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.Guid MELREMEX_Cam_IDField;
        
        private int MELREMEX_DRIVER_IDField;
        
        private System.Guid MELREMEX_EVENT_VIEWER_IDField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid MELREMEX_Cam_ID {
            get {
                return this.MELREMEX_Cam_IDField;
            }
            set {
                this.MELREMEX_Cam_IDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MELREMEX_DRIVER_ID {
            get {
                return this.MELREMEX_DRIVER_IDField;
            }
            set {
                this.MELREMEX_DRIVER_IDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid MELREMEX_EVENT_VIEWER_ID {
            get {
                return this.MELREMEX_EVENT_VIEWER_IDField;
            }
            set {
                this.MELREMEX_EVENT_VIEWER_IDField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MELREMEX_DriverEventPlaybackSlimInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.MELREMEX")]
    public partial class MELREMEX_DriverEventPlaybackSlimInfo : SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_DriverEventPlaybackSaveData {
    }
}
