namespace SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX {

    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MELREMEX_Entity_Base", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.MELREMEX")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_IntegrationPoint_SlimInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_Cam_SlimInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_EventViewer_SlimInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_Monitor_SlimInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_BeltaNo_SlimInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_Slave_SlimInfo))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_Display_SlimInfo))]
    public partial class MELREMEX_Entity_Base : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private System.Guid IDField;

        private string MELREMEX_OBJ_IDField;

        private string NameField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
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
        public string MELREMEX_OBJ_ID {
            get {
                return this.MELREMEX_OBJ_IDField;
            }
            set {
                this.MELREMEX_OBJ_IDField = value;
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
