namespace SyteLin.BeltaNo.DAL.Entities.Entity
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.CodeDom.Compiler;
    
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="LOperationResult", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Enti" +
        "ties.Entity")]
    public class LOperationResult : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.Guid ConnectionIdField;
        
        private string ContextField;
        
        private string DetailsField;
        
        private string MemberSignatureField;

        private SyteLin.BeltaNo.DAL.Entities.Driver.OperationType OperationTypeField;
        
        private System.Guid ResourceIdField;

        private SyteLin.BeltaNo.DAL.Entities.Entity.ResourceType ResourceTypeField;

        private SyteLin.BeltaNo.DAL.Entities.Driver.OperationResultType ResultTypeField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.Guid ConnectionId {
            get {
                return this.ConnectionIdField;
            }
            set {
                this.ConnectionIdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string Context {
            get {
                return this.ContextField;
            }
            set {
                this.ContextField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string Details {
            get {
                return this.DetailsField;
            }
            set {
                this.DetailsField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string MemberSignature {
            get {
                return this.MemberSignatureField;
            }
            set {
                this.MemberSignatureField = value;
            }
        }
        
        [DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Driver.OperationType OperationType {
            get {
                return this.OperationTypeField;
            }
            set {
                this.OperationTypeField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.Guid ResourceId {
            get {
                return this.ResourceIdField;
            }
            set {
                this.ResourceIdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.ResourceType ResourceType {
            get {
                return this.ResourceTypeField;
            }
            set {
                this.ResourceTypeField = value;
            }
        }
        
        [DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Driver.OperationResultType ResultType {
            get {
                return this.ResultTypeField;
            }
            set {
                this.ResultTypeField = value;
            }
        }
    }
}
