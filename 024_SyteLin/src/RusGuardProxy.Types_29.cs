[System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.Runtime.Serialization.DataContractAttribute(Name="AcsCustomDay", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.RusGuard.DAL.Entities.En" +
    "tity.ACS.Schedule")]
public class CustomDay : CustomizableDayBase {
    
    private SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsCustomizableDayType dayTypeField;
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public SyteLin.RusGuard.DAL.Entities.Entity.ACS.Schedule.AcsCustomizableDayType DayType {
        get {
            return this.dayTypeField;
        }
        set {
            this.dayTypeField = value;
        }
    }
}
