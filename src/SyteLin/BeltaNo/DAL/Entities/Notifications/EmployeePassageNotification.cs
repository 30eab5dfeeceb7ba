namespace SyteLin.BeltaNo.DAL.Entities.Notifications
{
    using System.Diagnostics;
    using System.Runtime.Serialization;
    using System.CodeDom.Compiler;
    
    
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="EmployeePassageNotification", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Ent" +
        "ities.Notifications")]
    public class EmployeePassageNotification : DriverEventNotification {
        
        private string EmployeeFirstNameField;
        
        private string EmployeeGroupFullPathField;
        
        private string EmployeeLastNameField;

        private string EmployeePositionField;
        
        private string EmployeeSecondNameField;

        [DataMemberAttribute()]
        public string EmployeeFirstName {
            get {
                return this.EmployeeFirstNameField;
            }
            set {
                this.EmployeeFirstNameField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string EmployeeGroupFullPath {
            get {
                return this.EmployeeGroupFullPathField;
            }
            set {
                this.EmployeeGroupFullPathField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string EmployeeLastName {
            get {
                return this.EmployeeLastNameField;
            }
            set {
                this.EmployeeLastNameField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string EmployeePosition {
            get {
                return this.EmployeePositionField;
            }
            set {
                this.EmployeePositionField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string EmployeeSecondName {
            get {
                return this.EmployeeSecondNameField;
            }
            set {
                this.EmployeeSecondNameField = value;
            }
        }
    }
}
