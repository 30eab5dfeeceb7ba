namespace SyteLin.BeltaNo.DAL.Entities.Entity.Security
{
    using System.Runtime.Serialization;
    
    
    [System.Runtime.Serialization.DataContractAttribute(Name="UserGroupType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.Security")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum UserGroupType
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Custom = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Administrators = 1,
    }
}
