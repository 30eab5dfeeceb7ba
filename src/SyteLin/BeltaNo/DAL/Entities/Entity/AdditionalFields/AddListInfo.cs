// The list kind of AddFieldInfo (its known type; written like its siblings, no member read).
namespace SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields {

    [System.Runtime.Serialization.DataContractAttribute(Name="AddListInfo", Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.AdditionalFields")]
    public class AddListInfo : AddFieldInfo {
    }
}
