namespace SyteLin.BeltaNo.DriverBase.DriverInterface
{
    using System.Runtime.Serialization;
    
    
    [System.Runtime.Serialization.DataContractAttribute(Name="ProcessingData", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DriverBase.Driver" +
        "Interface")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.FlagsAttribute()]
    public enum ProcessingData : int
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Keys = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Faces = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        All = 3,
    }
}
