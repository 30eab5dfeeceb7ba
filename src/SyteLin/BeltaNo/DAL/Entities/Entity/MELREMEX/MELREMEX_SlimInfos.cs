// The entity base's known kinds that stand nowhere (written like MELREMEX_BeltaNo_SlimInfo; no member read).
namespace SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX {

    [System.Runtime.Serialization.DataContractAttribute(Name="MELREMEX_IntegrationPoint_SlimInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX")]
    public partial class MELREMEX_IntegrationPoint_SlimInfo : MELREMEX_Entity_Base {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="MELREMEX_Cam_SlimInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX")]
    public partial class MELREMEX_Cam_SlimInfo : MELREMEX_Entity_Base {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="MELREMEX_EventViewer_SlimInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX")]
    public partial class MELREMEX_EventViewer_SlimInfo : MELREMEX_Entity_Base {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="MELREMEX_Monitor_SlimInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX")]
    public partial class MELREMEX_Monitor_SlimInfo : MELREMEX_Entity_Base {
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="MELREMEX_Slave_SlimInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX")]
    public partial class MELREMEX_Slave_SlimInfo : MELREMEX_Entity_Base {
    }
}
