namespace CalraTec {
    using System.Runtime.Serialization;
    using System;
    

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EmployeesInfoData2", Namespace="http://www.beltano.ru/")]
    [System.SerializableAttribute()]
    public partial class EmployeesInfoData2 : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int PageCountField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private CalraTec.AcsEmployeeSlim[] ValueField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PageCount {
            get {
                return this.PageCountField;
            }
            set {
                this.PageCountField = value;
                this.RaisePropertyChanged("PageCount");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public CalraTec.AcsEmployeeSlim[] Value {
            get {
                return this.ValueField;
            }
            set {
                this.ValueField = value;
                this.RaisePropertyChanged("Value");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsEmployeeSlim", Namespace="http://www.beltano.ru/")]
    [System.SerializableAttribute()]
    public partial class AcsEmployeeSlim : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CardCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string CardExternalCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private CalraTec.EmployeeCategory CategoryField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DepartmentField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DivisionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ExternalIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FullNameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsRemovedField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string KeyCodeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime LastAccessTimeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LocationField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string PersonnelNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RoomNumberField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool isTimeAndAttendanceSupportedField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CardCode {
            get {
                return this.CardCodeField;
            }
            set {
                this.CardCodeField = value;
                this.RaisePropertyChanged("CardCode");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CardExternalCode {
            get {
                return this.CardExternalCodeField;
            }
            set {
                this.CardExternalCodeField = value;
                this.RaisePropertyChanged("CardExternalCode");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public CalraTec.EmployeeCategory Category {
            get {
                return this.CategoryField;
            }
            set {
                this.CategoryField = value;
                this.RaisePropertyChanged("Category");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Department {
            get {
                return this.DepartmentField;
            }
            set {
                this.DepartmentField = value;
                this.RaisePropertyChanged("Department");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Division {
            get {
                return this.DivisionField;
            }
            set {
                this.DivisionField = value;
                this.RaisePropertyChanged("Division");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ExternalId {
            get {
                return this.ExternalIdField;
            }
            set {
                this.ExternalIdField = value;
                this.RaisePropertyChanged("ExternalId");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FullName {
            get {
                return this.FullNameField;
            }
            set {
                this.FullNameField = value;
                this.RaisePropertyChanged("FullName");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
                this.RaisePropertyChanged("Id");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsRemoved {
            get {
                return this.IsRemovedField;
            }
            set {
                this.IsRemovedField = value;
                this.RaisePropertyChanged("IsRemoved");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string KeyCode {
            get {
                return this.KeyCodeField;
            }
            set {
                this.KeyCodeField = value;
                this.RaisePropertyChanged("KeyCode");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime LastAccessTime {
            get {
                return this.LastAccessTimeField;
            }
            set {
                this.LastAccessTimeField = value;
                this.RaisePropertyChanged("LastAccessTime");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Location {
            get {
                return this.LocationField;
            }
            set {
                this.LocationField = value;
                this.RaisePropertyChanged("Location");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PersonnelNumber {
            get {
                return this.PersonnelNumberField;
            }
            set {
                this.PersonnelNumberField = value;
                this.RaisePropertyChanged("PersonnelNumber");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string RoomNumber {
            get {
                return this.RoomNumberField;
            }
            set {
                this.RoomNumberField = value;
                this.RaisePropertyChanged("RoomNumber");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool isTimeAndAttendanceSupported {
            get {
                return this.isTimeAndAttendanceSupportedField;
            }
            set {
                this.isTimeAndAttendanceSupportedField = value;
                this.RaisePropertyChanged("isTimeAndAttendanceSupported");
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EmployeeSortedColumn", Namespace="http://www.beltano.ru/")]
    public enum EmployeeSortedColumn : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CategoryName = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DepartmentName = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DivisionName = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FullName = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IsRemoved = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LastAccessTime = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LocationName = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PersonnelNumber = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RoomNumber = 8,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SortOrder", Namespace="http://www.beltano.ru/")]
    public enum SortOrder : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Asc = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Desc = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ascending = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AcsEmployeeFaceVectorFull", Namespace="http://www.beltano.ru/")]
    [System.SerializableAttribute()]
    public partial class AcsEmployeeFaceVectorFull : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] EmployeeFaceImageField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EmployeeFaceImageIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string EmployeeIdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IdField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime UpdateTimeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private float[] VectorField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] EmployeeFaceImage {
            get {
                return this.EmployeeFaceImageField;
            }
            set {
                this.EmployeeFaceImageField = value;
                this.RaisePropertyChanged("EmployeeFaceImage");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EmployeeFaceImageId {
            get {
                return this.EmployeeFaceImageIdField;
            }
            set {
                this.EmployeeFaceImageIdField = value;
                this.RaisePropertyChanged("EmployeeFaceImageId");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EmployeeId {
            get {
                return this.EmployeeIdField;
            }
            set {
                this.EmployeeIdField = value;
                this.RaisePropertyChanged("EmployeeId");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
                this.RaisePropertyChanged("Id");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime UpdateTime {
            get {
                return this.UpdateTimeField;
            }
            set {
                this.UpdateTimeField = value;
                this.RaisePropertyChanged("UpdateTime");
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public float[] Vector {
            get {
                return this.VectorField;
            }
            set {
                this.VectorField = value;
                this.RaisePropertyChanged("Vector");
            }
        }
    }
}
