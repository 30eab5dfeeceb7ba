namespace SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking
{
    using System.Runtime.Serialization;
    
    
    [System.Runtime.Serialization.DataContractAttribute(Name="WorkZonesAccessPointEventType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.TimeTracking")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum WorkZonesAccessPointEventType
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Entry = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Exit = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        LastEntry = 2,
    }
}
