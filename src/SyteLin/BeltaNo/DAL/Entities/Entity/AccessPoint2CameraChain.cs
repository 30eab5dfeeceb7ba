using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.DAL.Entities.Entity
{
    // A camera chained to an access point (DeviceDriverInfo.Cameras); no member is read: the server's fields travel
    // in ExtensionData.
    [DataContract(Name = "AccessPoint2CameraChain", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity")]
    public class AccessPoint2CameraChain : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
