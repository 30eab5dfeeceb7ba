// The base of the MELREMEX IIDK slim info (MelremexIidkSlimInfo); no member of it is read.
[System.Runtime.Serialization.DataContract(Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.MELREMEX")]
public class ControllerEndpointInfo : System.Runtime.Serialization.IExtensibleDataObject
{
	public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
}
