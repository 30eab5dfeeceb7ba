namespace SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking
{
    using System.Runtime.Serialization;
    
    
    [System.Runtime.Serialization.DataContractAttribute(Name="DayForm", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.TimeTracking")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum DayForm
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Weekday = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Weekend = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Holiday = 2,
    }
}
