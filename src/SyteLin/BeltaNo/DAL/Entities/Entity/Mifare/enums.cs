using System.Runtime.Serialization;
using System.CodeDom.Compiler;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.Mifare
{
    /// <summary>
    /// Тип карты Mifare
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"),
    DataContractAttribute(Name="ProfileType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Mifare")]
    public enum ProfileType : int
    {
        [EnumMemberAttribute()]
        Mifare = 1,
        [EnumMemberAttribute()]
        AppleGooglePay = 2,
        [EnumMemberAttribute()]
        BeltaNoAccessMobile = 4,

    }

    /// <summary>
    /// Типы аутентификации сектора
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="SectorAuthentication", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Mifare")]
    public enum SectorAuthentication : int
    {
        [EnumMemberAttribute()]
        ProtectionDataAndUID = 0,
        [EnumMemberAttribute()]
        ProtectionData = 1,
        [EnumMemberAttribute()]
        ProtectionDataOrUID = 2,
        [EnumMemberAttribute()]
        Sector = 3,
    }

    /// <summary>
    /// Уровень защиты излучения
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="EmissionProtectionLevel", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Mifare")]
    public enum EmissionProtectionLevel : int
    {
        [EnumMemberAttribute()]
        SL1 = 0,
        [EnumMemberAttribute()]
        SL3 = 1,
    }

    /// <summary>
    /// Данные блока
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="BlockData", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Mifare")]
    public enum BlockData : int
    {
        [EnumMemberAttribute()]
        None = 0,
        [EnumMemberAttribute()]
        Key = 1,
        [EnumMemberAttribute()]
        Biometric = 2,
    }
}
