namespace SyteLin.BeltaNo.DAL.Entities.Entity.StorageState
{
    using System.Runtime.Serialization;
    
    
    [System.Runtime.Serialization.DataContractAttribute(Name="RecognitionMarker", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Enti" +
        "ty.StorageState")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum RecognitionMarker : short
    {
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MELREMEX = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        NTEchLab = 1,
    }
}
