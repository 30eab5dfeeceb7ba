namespace SyteLin.BeltaNo.Net.Services.Entities
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.CodeDom.Compiler;
    
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [KnownTypeAttribute(typeof(SyteLin.BeltaNo.Net.Services.Entities.DeviceCallMethodOperation))]
    [DataContractAttribute(Name="DeviceOperation", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.Net.Services.Ent" +
        "ities")]
    public class DeviceOperation : CalraTec.Operation {
        
        private System.Guid IdField;

        [DataMemberAttribute()]
        public System.Guid Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
    }
}
