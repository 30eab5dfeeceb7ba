using System.Runtime.Serialization;
using System.CodeDom.Compiler;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification
{
    /// <summary>
    /// Режим отображения панели с предыдущим посетителем
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="ShowPreviousVisitorMode", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ScreenLayout.CellContent.PhotoIdentification")]
    public enum ShowPreviousVisitorMode : byte
    {
        [EnumMemberAttribute()]
        None = 0,
        [EnumMemberAttribute()]
        Right = 1,
        [EnumMemberAttribute()]
        Bottom = 2,
    }
}
