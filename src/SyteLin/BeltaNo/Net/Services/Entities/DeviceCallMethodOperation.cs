namespace SyteLin.BeltaNo.Net.Services.Entities
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.CodeDom.Compiler;
    
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="DeviceCallMethodOperation", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.Net.Services.Ent" +
        "ities")]
    public class DeviceCallMethodOperation : SyteLin.BeltaNo.Net.Services.Entities.DeviceOperation {
        
        private System.Nullable<long> LogMessageIdField;
        
        private string[] MethodArgsField;
        
        private string MethodNameField;

        [DataMemberAttribute()]
        public System.Nullable<long> LogMessageId {
            get {
                return this.LogMessageIdField;
            }
            set {
                this.LogMessageIdField = value;
            }
        }

        [DataMemberAttribute()]
        public string[] MethodArgs {
            get {
                return this.MethodArgsField;
            }
            set {
                this.MethodArgsField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string MethodName {
            get {
                return this.MethodNameField;
            }
            set {
                this.MethodNameField = value;
            }
        }
    }
}
