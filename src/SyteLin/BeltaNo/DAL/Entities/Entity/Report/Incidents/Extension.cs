using System.Runtime.Serialization;
using System.CodeDom.Compiler;

namespace SyteLin.BeltaNo.DAL.Entities.Entity.Report.Incidents
{
    /// <summary>
    /// Расширение
    /// </summary>
    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContractAttribute(Name="Extension", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.Report.Incidents")]
    public enum Extension : int
    {
        [EnumMemberAttribute()]
        Word = 0,
        [EnumMemberAttribute()]
        Excel = 1,
    }
}
