[System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.Runtime.Serialization.DataContractAttribute(Name="AcsEmployeeGroupReactionInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.Rus" +
    "Guard.DAL.Entities.Entity.ACS.Employees")]
public class EmployeeGroupReactionInfo : EmployeeGroup {
    
    private EmployeeGroupReactionInfo[] employeeGroupsField;
    
    private System.Guid[] groupIdsField;
    
    private System.Guid[] excludedGroupIdsField;
    
    [System.Runtime.Serialization.DataMemberAttribute(Name="EmployeeGroups")]
    public EmployeeGroupReactionInfo[] EmployeeGroups {
        get {
            return this.employeeGroupsField;
        }
        set {
            this.employeeGroupsField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Guid[] GroupIds {
        get {
            return this.groupIdsField;
        }
        set {
            this.groupIdsField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Guid[] ExcludedGroupIds {
        get {
            return this.excludedGroupIdsField;
        }
        set {
            this.excludedGroupIdsField = value;
        }
    }
}
