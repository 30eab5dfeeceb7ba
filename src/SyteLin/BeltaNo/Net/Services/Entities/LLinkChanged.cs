namespace SyteLin.BeltaNo.Net.Services.Entities
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.CodeDom.Compiler;
    using SyteLin.BeltaNo.DAL.Entities.Entity;
    
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="LLinkChanged", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.Net.Services.Ent" +
        "ities")]
    public class LLinkChanged : object, IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private CUDType CUDTypeField;
        
        private System.Guid ChildIdField;

        private LinkType LinkTypeField;
        
        private System.Guid ParentIdField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public CUDType CUDType {
            get {
                return this.CUDTypeField;
            }
            set {
                this.CUDTypeField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.Guid ChildId {
            get {
                return this.ChildIdField;
            }
            set {
                this.ChildIdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public LinkType LinkType {
            get {
                return this.LinkTypeField;
            }
            set {
                this.LinkTypeField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.Guid ParentId {
            get {
                return this.ParentIdField;
            }
            set {
                this.ParentIdField = value;
            }
        }
    }
}
