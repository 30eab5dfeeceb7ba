namespace SyteLin.BeltaNo.Net.Services.Entities
{
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.CodeDom.Compiler;
    
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="LNetworkChanges", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.Net.Services.Ent" +
        "ities")]
    public class LNetworkChanges : object, IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.LDriverAdded[] DriversAddedField;
        
        private SyteLin.BeltaNo.Net.Services.Entities.LLinkChanged[] LinkChangesField;

        private SyteLin.BeltaNo.DAL.Entities.Entity.LNetworkAdded[] NetworksAddedField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.LOperationResult[] OperationResultsField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.LResourceProperty[] PropertiesField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.LResourceInfo[] ResourcesRemovedField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.LServerAdded[] ServersAddedField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.LResourceProperty[] StatesField;
        
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.LDriverAdded[] DriversAdded {
            get {
                return this.DriversAddedField;
            }
            set {
                this.DriversAddedField = value;
            }
        }
        
        [DataMemberAttribute()]
        public SyteLin.BeltaNo.Net.Services.Entities.LLinkChanged[] LinkChanges {
            get {
                return this.LinkChangesField;
            }
            set {
                this.LinkChangesField = value;
            }
        }
        
        [DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.LNetworkAdded[] NetworksAdded {
            get {
                return this.NetworksAddedField;
            }
            set {
                this.NetworksAddedField = value;
            }
        }
        
        [DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.LOperationResult[] OperationResults {
            get {
                return this.OperationResultsField;
            }
            set {
                this.OperationResultsField = value;
            }
        }
        
        [DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.LResourceProperty[] Properties {
            get {
                return this.PropertiesField;
            }
            set {
                this.PropertiesField = value;
            }
        }
        
        [DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.LResourceInfo[] ResourcesRemoved {
            get {
                return this.ResourcesRemovedField;
            }
            set {
                this.ResourcesRemovedField = value;
            }
        }
        
        [DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.LServerAdded[] ServersAdded {
            get {
                return this.ServersAddedField;
            }
            set {
                this.ServersAddedField = value;
            }
        }
        
        [DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.LResourceProperty[] States {
            get {
                return this.StatesField;
            }
            set {
                this.StatesField = value;
            }
        }
    }
}
