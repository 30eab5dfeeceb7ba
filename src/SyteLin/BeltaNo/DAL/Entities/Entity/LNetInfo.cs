namespace SyteLin.BeltaNo.DAL.Entities.Entity
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.CodeDom.Compiler;
    
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="LNetInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entiti" +
        "es.Entity")]
    public class LNetInfo : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private string GatewayUrlField;

        private System.Guid IdField;

        private bool IsAttachedField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string GatewayUrl {
            get {
                return this.GatewayUrlField;
            }
            set {
                this.GatewayUrlField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.Guid Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public bool IsAttached {
            get {
                return this.IsAttachedField;
            }
            set {
                this.IsAttachedField = value;
            }
        }
    }
}
