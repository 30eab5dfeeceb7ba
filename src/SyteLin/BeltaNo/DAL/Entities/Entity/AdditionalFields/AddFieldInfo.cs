namespace SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// AddDateTimeInfo 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="AddDateTimeInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
        "ity.AdditionalFields")]
    public class AddDateTimeInfo : AddFieldInfo {
        
        private System.Nullable<System.DateTime> ValueField;
        
        [DataMemberAttribute()]
        public System.Nullable<System.DateTime> Value {
            get {
                return this.ValueField;
            }
            set {
                this.ValueField = value;
            }
        }
    }
    
    /// <summary>
    /// AddFieldInfo 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="AddFieldInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
        "ity.AdditionalFields")]
    [KnownTypeAttribute(typeof(AddIntInfo))]
    [KnownTypeAttribute(typeof(AddDoubleInfo))]
    [KnownTypeAttribute(typeof(AddColorInfo))]
    [KnownTypeAttribute(typeof(AddStringInfo))]
    [KnownTypeAttribute(typeof(AddListInfo))]
    [KnownTypeAttribute(typeof(AddDateTimeInfo))]
    public class AddFieldInfo : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.Guid IDField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.Guid ID {
            get {
                return this.IDField;
            }
            set {
                this.IDField = value;
            }
        }
    }
    
    /// <summary>
    /// AddDoubleInfo 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="AddDoubleInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
        "ity.AdditionalFields")]
    public class AddDoubleInfo : AddFieldInfo {
        
        private System.Nullable<double> ValueField;
        
        [DataMemberAttribute()]
        public System.Nullable<double> Value {
            get {
                return this.ValueField;
            }
            set {
                this.ValueField = value;
            }
        }
    }
    
    /// <summary>
    /// AddIntInfo 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="AddIntInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
        "ity.AdditionalFields")]
    public class AddIntInfo : AddFieldInfo {
        
        private System.Nullable<int> ValueField;
        
        [DataMemberAttribute()]
        public System.Nullable<int> Value {
            get {
                return this.ValueField;
            }
            set {
                this.ValueField = value;
            }
        }
    }
    
    /// <summary>
    /// AddStringInfo 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="AddStringInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
        "ity.AdditionalFields")]
    public class AddStringInfo : AddFieldInfo {
        
        private string ValueField;
        
        [DataMemberAttribute()]
        public string Value {
            get {
                return this.ValueField;
            }
            set {
                this.ValueField = value;
            }
        }
    }
    
    /// <summary>
    /// AddColorInfo 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="AddColorInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
        "ity.AdditionalFields")]
    public class AddColorInfo : AddFieldInfo {
        
        private byte[] ValueField;
        
        [DataMemberAttribute()]
        public byte[] Value {
            get {
                return this.ValueField;
            }
            set {
                this.ValueField = value;
            }
        }
    }
}
