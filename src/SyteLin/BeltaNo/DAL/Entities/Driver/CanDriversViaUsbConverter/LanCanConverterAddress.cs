using System.Runtime.Serialization;

namespace SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter
{
    // A converter's address on the network (CanConverterAddress.LanCanConverterAddress, beside UsbCanConverterAddress);
    // no member is read: the server's fields travel in ExtensionData.
    [DataContract(Name = "LanCanConverterAddress", Namespace = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter")]
    public class LanCanConverterAddress : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
