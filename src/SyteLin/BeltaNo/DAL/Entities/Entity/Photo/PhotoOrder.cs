namespace SyteLin.BeltaNo.DAL.Entities.Entity.Photo {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;
    using SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields;
    
    
    /// <summary>
    /// PhotoOrder 
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="PhotoOrder", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Pho" +
        "to")]
    public class PhotoOrder : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        private System.Guid IDField;
        
        private bool LeavePhotoMarkerLikeBaseField;
        
        private string NameField;
        
        private int OrderField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields.OwnerFieldType OwnerTypeField;
        
        private SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields.PhotoMarker PhotoMarkerField;
        
        private int PhotoNumberField;
        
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
        public bool LeavePhotoMarkerLikeBase {
            get {
                return this.LeavePhotoMarkerLikeBaseField;
            }
            set {
                this.LeavePhotoMarkerLikeBaseField = value;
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
        public SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields.OwnerFieldType OwnerType {
            get {
                return this.OwnerTypeField;
            }
            set {
                this.OwnerTypeField = value;
            }
        }
        
        [DataMemberAttribute()]
        public SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields.PhotoMarker PhotoMarker {
            get {
                return this.PhotoMarkerField;
            }
            set {
                this.PhotoMarkerField = value;
            }
        }
        
        [DataMemberAttribute()]
        public int PhotoNumber {
            get {
                return this.PhotoNumberField;
            }
            set {
                this.PhotoNumberField = value;
            }
        }
    }
}
