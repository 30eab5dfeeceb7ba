[System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.Runtime.Serialization.DataContractAttribute(Name="AcsWorkDayWithTransfer", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities" +
    ".Entity.ACS.Schedule")]
public class WorkDayWithTransfer : CustomizableDayBase {
    
    private System.DateTime transferDateField;
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.DateTime TransferDate {
        get {
            return this.transferDateField;
        }
        set {
            this.transferDateField = value;
        }
    }
}
