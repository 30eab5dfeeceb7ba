namespace SyteLin.BeltaNo.DAL.Entities.Entity.TimeTracking
{
    using System.Runtime.Serialization;
    
    
    [System.Runtime.Serialization.DataContractAttribute(Name="WorkZonesAccessPointType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.TimeTracking")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum WorkZonesAccessPointType
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Exit = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Entry = 1,
    }
}
