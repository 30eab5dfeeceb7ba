namespace SyteLin.BeltaNo.DAL.Entities.Entity.IvidionCamera
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.CodeDom.Compiler;
    
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="IvideonCameraDriverInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Ent" +
        "ities.Entity.IvidionCamera")]
    public class IvideonCameraDriverInfo : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.Guid DriverIdField;
        
        private string NameField;
        
        private System.Guid ServerIDField;
        
        private string ServerTypeField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.Guid DriverId {
            get {
                return this.DriverIdField;
            }
            set {
                this.DriverIdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.Guid ServerID {
            get {
                return this.ServerIDField;
            }
            set {
                this.ServerIDField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string ServerType {
            get {
                return this.ServerTypeField;
            }
            set {
                this.ServerTypeField = value;
            }
        }
    }
}
