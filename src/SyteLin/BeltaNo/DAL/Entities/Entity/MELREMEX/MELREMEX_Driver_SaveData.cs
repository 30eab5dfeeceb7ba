namespace SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX {

    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MELREMEX_Driver_SaveData", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.MELREMEX")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_Driver_SlimInfo))]
    public partial class MELREMEX_Driver_SaveData : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.Guid DriverIDField;
        
        private System.Guid MELREMEX_BeltaNoIntegrationPoint_IDField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid DriverID {
            get {
                return this.DriverIDField;
            }
            set {
                this.DriverIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid MELREMEX_BeltaNoIntegrationPoint_ID {
            get {
                return this.MELREMEX_BeltaNoIntegrationPoint_IDField;
            }
            set {
                this.MELREMEX_BeltaNoIntegrationPoint_IDField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MELREMEX_Driver_SlimInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.MELREMEX")]
    public partial class MELREMEX_Driver_SlimInfo : SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_Driver_SaveData {
        
        private SyteLin.BeltaNo.DAL.Entities.Driver.AcsAccessPointType AccessPointTypeField;
        
        private int MELREMEX_DriverIDField;
        
        private string NameField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Driver.AcsAccessPointType AccessPointType {
            get {
                return this.AccessPointTypeField;
            }
            set {
                this.AccessPointTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MELREMEX_DriverID {
            get {
                return this.MELREMEX_DriverIDField;
            }
            set {
                this.MELREMEX_DriverIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
    }
}
