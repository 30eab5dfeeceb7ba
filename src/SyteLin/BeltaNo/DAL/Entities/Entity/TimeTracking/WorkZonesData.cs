namespace SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking
{
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.CodeDom.Compiler;
    
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="WorkZonesData", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Ent" +
        "ities.Entity.TimeTracking")]
    public class WorkZonesData : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private long CountField;

        private bool IsRootOwnerField;

        private bool UseParentWorkZoneField;
        
        private global::WorkZoneSlimInfo[] WorkZonesSlimInfoField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public long Count {
            get {
                return this.CountField;
            }
            set {
                this.CountField = value;
            }
        }
        
        [DataMemberAttribute()]
        public bool IsRootOwner {
            get {
                return this.IsRootOwnerField;
            }
            set {
                this.IsRootOwnerField = value;
            }
        }
        
        [DataMemberAttribute()]
        public bool UseParentWorkZone {
            get {
                return this.UseParentWorkZoneField;
            }
            set {
                this.UseParentWorkZoneField = value;
            }
        }
        
        [DataMemberAttribute()]
        public global::WorkZoneSlimInfo[] WorkZonesSlimInfo {
            get {
                return this.WorkZonesSlimInfoField;
            }
            set {
                this.WorkZonesSlimInfoField = value;
            }
        }
    }
}
