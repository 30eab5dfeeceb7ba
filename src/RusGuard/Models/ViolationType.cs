namespace RusGuard.Models
{
    [System.Runtime.Serialization.DataContract(Name = "ViolationType", Namespace = "http://schemas.datacontract.org/2004/07/RusGuard.Models")]
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    public enum ViolationType : int
    {
        [System.Runtime.Serialization.EnumMember]
        PVTR = 0,

        [System.Runtime.Serialization.EnumMember]
        Late = 1,

        [System.Runtime.Serialization.EnumMember]
        LessThanDailyAllowance = 2,

        [System.Runtime.Serialization.EnumMember]
        EarlyDeparture = 3,

        [System.Runtime.Serialization.EnumMember]
        LongLunchBrake = 4,

        [System.Runtime.Serialization.EnumMember]
        AfterHours = 5,
    }
}
