namespace SyteLin.BeltaNo.DAL.Entities.Entity.StorageState
{
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// Тип состояния хранилища
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="StorageStateEnum", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.StorageState")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum StorageStateEnum
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Add = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Change = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Delete = 2,
    }
}
