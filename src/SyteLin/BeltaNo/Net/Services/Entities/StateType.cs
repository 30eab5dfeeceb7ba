using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.Net.Services.Entities
{
    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "StateType", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.Net.Services.Entities")]
    public enum StateType
    {
        [EnumMember]
        New,
        [EnumMember]
        Deleting,
        [EnumMember]
        Modifying,
        [EnumMember]
        ModifyingDeviceIdentificator,
        [EnumMember]
        Unknown
    }
}
