namespace SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CellContentFotoIdentificationInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.ScreenLayout.CellContent.PhotoIdentification")]
    public partial class CellContentFotoIdentificationInfo : SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification.CellContentFotoIdentificationSaveData {
        
        private string AccessPointDriverNameField;
        
        private System.Nullable<SyteLin.BeltaNo.DAL.Entities.Driver.AcsAccessPointType> AcsAccessPointTypeField;
        
        private System.Guid CellIdField;
        
        private byte[] ColorFieldField;
        
        private string ColorFieldNameField;
        
        private System.Nullable<int> PhotoNumberField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AccessPointDriverName {
            get {
                return this.AccessPointDriverNameField;
            }
            set {
                this.AccessPointDriverNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<SyteLin.BeltaNo.DAL.Entities.Driver.AcsAccessPointType> AcsAccessPointType {
            get {
                return this.AcsAccessPointTypeField;
            }
            set {
                this.AcsAccessPointTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid CellId {
            get {
                return this.CellIdField;
            }
            set {
                this.CellIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] ColorField {
            get {
                return this.ColorFieldField;
            }
            set {
                this.ColorFieldField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ColorFieldName {
            get {
                return this.ColorFieldNameField;
            }
            set {
                this.ColorFieldNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> PhotoNumber {
            get {
                return this.PhotoNumberField;
            }
            set {
                this.PhotoNumberField = value;
            }
        }
    }
}
