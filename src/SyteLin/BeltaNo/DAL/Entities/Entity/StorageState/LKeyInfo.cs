namespace SyteLin.BeltaNo.DAL.Entities.Entity.StorageState {

    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="LKeyInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.StorageState")]
    public partial class LKeyInfo : SyteLin.BeltaNo.DAL.Entities.Entity.StorageState.LStateBase {
        
        private System.Guid AccessPointIDField;
        
        private string DataField;
        
        private DriverSettings DriverSettingsField;
        
        private string EmployeeFirstNameField;
        
        private System.Guid EmployeeIDField;
        
        private string EmployeeLastNameField;
        
        private string EmployeeSecondNameField;
        
        private System.Nullable<System.DateTime> EndDateField;
        
        private byte[] Finger1_TemplateField;
        
        private byte[] Finger2_TemplateField;
        
        private byte[] Finger3_TemplateField;
        
        private byte[] Finger4_TemplateField;
        
        private byte[] Finger5_TemplateField;
        
        private int IDField;
        
        private bool IsForBiometricsField;
        
        private long KeyNumberField;
        
        private System.Nullable<long> PINCodeField;
        
        private System.Nullable<long> PINCodeUnderPressureField;
        
        private System.Nullable<System.DateTime> StartDateField;
        
        private System.Nullable<int> TabNumberField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid AccessPointID {
            get {
                return this.AccessPointIDField;
            }
            set {
                this.AccessPointIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Data {
            get {
                return this.DataField;
            }
            set {
                this.DataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DriverSettings DriverSettings {
            get {
                return this.DriverSettingsField;
            }
            set {
                this.DriverSettingsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EmployeeFirstName {
            get {
                return this.EmployeeFirstNameField;
            }
            set {
                this.EmployeeFirstNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid EmployeeID {
            get {
                return this.EmployeeIDField;
            }
            set {
                this.EmployeeIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EmployeeLastName {
            get {
                return this.EmployeeLastNameField;
            }
            set {
                this.EmployeeLastNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string EmployeeSecondName {
            get {
                return this.EmployeeSecondNameField;
            }
            set {
                this.EmployeeSecondNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> EndDate {
            get {
                return this.EndDateField;
            }
            set {
                this.EndDateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Finger1_Template {
            get {
                return this.Finger1_TemplateField;
            }
            set {
                this.Finger1_TemplateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Finger2_Template {
            get {
                return this.Finger2_TemplateField;
            }
            set {
                this.Finger2_TemplateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Finger3_Template {
            get {
                return this.Finger3_TemplateField;
            }
            set {
                this.Finger3_TemplateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Finger4_Template {
            get {
                return this.Finger4_TemplateField;
            }
            set {
                this.Finger4_TemplateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Finger5_Template {
            get {
                return this.Finger5_TemplateField;
            }
            set {
                this.Finger5_TemplateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ID {
            get {
                return this.IDField;
            }
            set {
                this.IDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsForBiometrics {
            get {
                return this.IsForBiometricsField;
            }
            set {
                this.IsForBiometricsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long KeyNumber {
            get {
                return this.KeyNumberField;
            }
            set {
                this.KeyNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<long> PINCode {
            get {
                return this.PINCodeField;
            }
            set {
                this.PINCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<long> PINCodeUnderPressure {
            get {
                return this.PINCodeUnderPressureField;
            }
            set {
                this.PINCodeUnderPressureField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> StartDate {
            get {
                return this.StartDateField;
            }
            set {
                this.StartDateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<int> TabNumber {
            get {
                return this.TabNumberField;
            }
            set {
                this.TabNumberField = value;
            }
        }
    }
}
