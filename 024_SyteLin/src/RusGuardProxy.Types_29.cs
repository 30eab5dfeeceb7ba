[System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.Runtime.Serialization.DataContractAttribute(Name="AcsCustomDay", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.En" +
    "tity.ACS.Schedule")]
public class CustomDay : CustomizableDayBase {
    
    private global::CustomizableDayType dayTypeField;
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public global::CustomizableDayType DayType {
        get {
            return this.dayTypeField;
        }
        set {
            this.dayTypeField = value;
        }
    }
}
