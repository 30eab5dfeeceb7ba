namespace SyteLin.BeltaNo.DAL.Entities.Notifications
{
    using System;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.CodeDom.Compiler;
    
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="DriverEventNotification", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Ent" +
        "ities.Notifications")]
    [KnownTypeAttribute(typeof(SyteLin.BeltaNo.DAL.Entities.Notifications.EmployeePassageNotification))]
    public class DriverEventNotification : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.DateTime DateTimeField;
        
        private string DetailsField;
        
        private System.Guid DriverIdField;

        private System.Nullable<System.Guid> EmployeeIdField;

        private bool IsKeyEventField;

        private System.Nullable<long> LogMessageIdField;
        
        private string MessageField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgSubType MessageSubTypeField;
        
        private SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgType MessageTypeField;

        private System.Nullable<System.Guid> OperatorIdField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.DateTime DateTime {
            get {
                return this.DateTimeField;
            }
            set {
                this.DateTimeField = value;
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
        public System.Guid DriverId {
            get {
                return this.DriverIdField;
            }
            set {
                this.DriverIdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.Nullable<System.Guid> EmployeeId {
            get {
                return this.EmployeeIdField;
            }
            set {
                this.EmployeeIdField = value;
            }
        }
        
        [DataMemberAttribute()]
        public bool IsKeyEvent {
            get {
                return this.IsKeyEventField;
            }
            set {
                this.IsKeyEventField = value;
            }
        }
        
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
        public string Message {
            get {
                return this.MessageField;
            }
            set {
                this.MessageField = value;
            }
        }
        
        [DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.Log.LogMsgSubType MessageSubType {
            get {
                return this.MessageSubTypeField;
            }
            set {
                this.MessageSubTypeField = value;
            }
        }
        
        [DataMemberAttribute()]
        public SyteLin.RusGuard.DAL.Entities.Entity.Log.LogMsgType MessageType {
            get {
                return this.MessageTypeField;
            }
            set {
                this.MessageTypeField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.Nullable<System.Guid> OperatorId {
            get {
                return this.OperatorIdField;
            }
            set {
                this.OperatorIdField = value;
            }
        }
    }
}
