[System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.Runtime.Serialization.DataContractAttribute(Name="AcsEmployeeSchedule", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities" +
    ".Entity.ACS.Employees")]
public class EmployeeSchedule : EmployeeScheduleSaveData {
    
    private System.Guid employeeIdField;
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Guid EmployeeId {
        get {
            return this.employeeIdField;
        }
        set {
            this.employeeIdField = value;
        }
    }
}
