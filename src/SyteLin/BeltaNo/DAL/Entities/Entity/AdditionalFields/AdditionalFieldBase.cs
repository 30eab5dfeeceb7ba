namespace SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// AdditionalFieldBase 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="AdditionalFieldBase", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
        "ity.AdditionalFields")]
    [KnownTypeAttribute(typeof(DateTimeField))]
    [KnownTypeAttribute(typeof(DoubleField))]
    [KnownTypeAttribute(typeof(ListField))]
    [KnownTypeAttribute(typeof(StringField))]
    [KnownTypeAttribute(typeof(ColorField))]
    [KnownTypeAttribute(typeof(IntegerField))]
    public class AdditionalFieldBase : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private FieldType FieldTypeField;
        
        private System.Guid IDField;
        
        private bool IsForEmployeeField;
        
        private bool IsForEmployeeGroupField;
        
        private bool IsNotForShowField;
        
        private bool IsRequiredField;
        
        private string NameField;
        
        private int OrderField;
        
        private OwnerFieldType OwnerTypeField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public FieldType FieldType {
            get {
                return this.FieldTypeField;
            }
            set {
                this.FieldTypeField = value;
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
        
        [DataMemberAttribute()]
        public bool IsForEmployee {
            get {
                return this.IsForEmployeeField;
            }
            set {
                this.IsForEmployeeField = value;
            }
        }
        
        [DataMemberAttribute()]
        public bool IsForEmployeeGroup {
            get {
                return this.IsForEmployeeGroupField;
            }
            set {
                this.IsForEmployeeGroupField = value;
            }
        }
        
        [DataMemberAttribute()]
        public bool IsNotForShow {
            get {
                return this.IsNotForShowField;
            }
            set {
                this.IsNotForShowField = value;
            }
        }
        
        [DataMemberAttribute()]
        public bool IsRequired {
            get {
                return this.IsRequiredField;
            }
            set {
                this.IsRequiredField = value;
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
        public int Order {
            get {
                return this.OrderField;
            }
            set {
                this.OrderField = value;
            }
        }
        
        [DataMemberAttribute()]
        public OwnerFieldType OwnerType {
            get {
                return this.OwnerTypeField;
            }
            set {
                this.OwnerTypeField = value;
            }
        }
    }
    
    /// <summary>
    /// OwnerValueBase 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="OwnerValueBase", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
        "ity.AdditionalFields")]
    [KnownTypeAttribute(typeof(OwnerIntValue))]
    [KnownTypeAttribute(typeof(OwnerStringValue))]
    [KnownTypeAttribute(typeof(OwnerColorValue))]
    [KnownTypeAttribute(typeof(OwnerDoubleValue))]
    [KnownTypeAttribute(typeof(OwnerDateTimeValue))]
    [KnownTypeAttribute(typeof(OwnerListValue))]
    public class OwnerValueBase : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.Guid OwnerIdField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.Guid OwnerId {
            get {
                return this.OwnerIdField;
            }
            set {
                this.OwnerIdField = value;
            }
        }
    }
    
    /// <summary>
    /// DateTimeField 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="DateTimeField", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
        "ity.AdditionalFields")]
    public class DateTimeField : AdditionalFieldBase {
        
        private System.Nullable<System.DateTime> DefaultValueField;
        
        private string FormatField;
        
        private System.Nullable<bool> IsCurrentField;
        
        [DataMemberAttribute()]
        public System.Nullable<System.DateTime> DefaultValue {
            get {
                return this.DefaultValueField;
            }
            set {
                this.DefaultValueField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string Format {
            get {
                return this.FormatField;
            }
            set {
                this.FormatField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.Nullable<bool> IsCurrent {
            get {
                return this.IsCurrentField;
            }
            set {
                this.IsCurrentField = value;
            }
        }
    }
    
    /// <summary>
    /// DoubleField 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="DoubleField", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
        "ity.AdditionalFields")]
    public class DoubleField : AdditionalFieldBase {
        
        private System.Nullable<double> DefaultValueField;
        
        [DataMemberAttribute()]
        public System.Nullable<double> DefaultValue {
            get {
                return this.DefaultValueField;
            }
            set {
                this.DefaultValueField = value;
            }
        }
    }
    
    /// <summary>
    /// StringField 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="StringField", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
        "ity.AdditionalFields")]
    public class StringField : AdditionalFieldBase {
        
        private string DefaultValueField;
        
        [DataMemberAttribute()]
        public string DefaultValue {
            get {
                return this.DefaultValueField;
            }
            set {
                this.DefaultValueField = value;
            }
        }
    }
    
    /// <summary>
    /// ColorField 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="ColorField", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
        "ity.AdditionalFields")]
    public class ColorField : AdditionalFieldBase {
        
        private byte[] DefaultValueField;
        
        [DataMemberAttribute()]
        public byte[] DefaultValue {
            get {
                return this.DefaultValueField;
            }
            set {
                this.DefaultValueField = value;
            }
        }
    }
    
    /// <summary>
    /// ListField 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="ListField", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity" +
        ".AdditionalFields")]
    public class ListField : AdditionalFieldBase {
        
        private ListItem DefaultValueField;
        
        private ListItem[] ItemsField;
        
        [DataMemberAttribute()]
        public ListItem DefaultValue {
            get {
                return this.DefaultValueField;
            }
            set {
                this.DefaultValueField = value;
            }
        }
        
        [DataMemberAttribute()]
        public ListItem[] Items {
            get {
                return this.ItemsField;
            }
            set {
                this.ItemsField = value;
            }
        }
    }
    
    /// <summary>
    /// ListItem 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="ListItem", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.AdditionalFields")]
    public class ListItem : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.Guid IDField;
        
        private string ItemValueField;
        
        private int OrderField;
        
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
        
        [DataMemberAttribute()]
        public string ItemValue {
            get {
                return this.ItemValueField;
            }
            set {
                this.ItemValueField = value;
            }
        }
        
        [DataMemberAttribute()]
        public int Order {
            get {
                return this.OrderField;
            }
            set {
                this.OrderField = value;
            }
        }
    }
    
    /// <summary>
    /// OwnerDateTimeValue 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="OwnerDateTimeValue", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entitie" +
        "s.Entity.AdditionalFields")]
    public class OwnerDateTimeValue : OwnerValueBase {
        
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
    /// OwnerDoubleValue 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="OwnerDoubleValue", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entitie" +
        "s.Entity.AdditionalFields")]
    public class OwnerDoubleValue : OwnerValueBase {
        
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
    /// OwnerIntValue 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="OwnerIntValue", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Ent" +
        "ity.AdditionalFields")]
    public class OwnerIntValue : OwnerValueBase {
        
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
    /// OwnerStringValue 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="OwnerStringValue", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entitie" +
        "s.Entity.AdditionalFields")]
    public class OwnerStringValue : OwnerValueBase {
        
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
    /// OwnerColorValue 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="OwnerColorValue", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities" +
        ".Entity.AdditionalFields")]
    public class OwnerColorValue : OwnerValueBase {
        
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
    
    /// <summary>
    /// OwnerAdditionalFieldsValue 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="OwnerAdditionalFieldsValue", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL" +
        ".Entities.Entity.AdditionalFields")]
    public class OwnerAdditionalFieldsValue : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private AdditionalFieldValue[] FieldsField;
        
        private System.Guid OwnerIDField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public AdditionalFieldValue[] Fields {
            get {
                return this.FieldsField;
            }
            set {
                this.FieldsField = value;
            }
        }
        
        [DataMemberAttribute()]
        public System.Guid OwnerID {
            get {
                return this.OwnerIDField;
            }
            set {
                this.OwnerIDField = value;
            }
        }
    }
}
