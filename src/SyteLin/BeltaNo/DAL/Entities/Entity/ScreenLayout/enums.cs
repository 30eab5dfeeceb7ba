using System.Runtime.Serialization;
using System.CodeDom.Compiler;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout
{
    /// <summary>
    /// Тип содержимого полиэкрана
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="ScreenCellContentType", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout")]
    public enum ScreenCellContentType : int
    {
        [EnumMemberAttribute()]
        None = 0,
        [EnumMemberAttribute()]
        PhotoIdentification = 1,
        [EnumMemberAttribute()]
        Camera = 2,
    }

    /// <summary>
    /// Режим отображения картинки в ячейке полиэкрана
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"),
    DataContractAttribute(Name="ScreenScaleMode", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout")]
    public enum ScreenScaleMode : byte
    {
        [EnumMemberAttribute()]
        Fit = 0,
        [EnumMemberAttribute()]
        Stretch = 1,
    }

    /// <summary>
    /// Соотношение сторон экрана
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0"),
    DataContractAttribute(Name="ScreenAspectRatio", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout")]
    public enum ScreenAspectRatio : byte
    {
        [EnumMemberAttribute()]
        AspectRatio16x9 = 0,
        [EnumMemberAttribute()]
        AspectRatio16x10 = 1,
        [EnumMemberAttribute()]
        AspectRatio4x3 = 2,
    }
}
