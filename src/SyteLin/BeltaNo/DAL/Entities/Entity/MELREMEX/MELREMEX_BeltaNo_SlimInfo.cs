namespace SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX {

    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="MELREMEX_BeltaNo_SlimInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
        "y.MELREMEX")]
    public partial class MELREMEX_BeltaNo_SlimInfo : SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX.MELREMEX_Entity_Base {
    }
}
