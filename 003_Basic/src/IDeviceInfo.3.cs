/// <summary>
/// Read-write description of a device: its identity, vendor and model, network address, login
/// credentials, location, and flags for whether it was discovered and is supported.
/// </summary>
public interface IDeviceInfo
{
    string Description { get; set; }

    string Manufacturer { get; set; }

    bool IsDiscovered { get; set; }

    bool IsSupported { get; set; }

    string SerialNumber { get; set; }

    string FirmwareVersion { get; set; }

    string MacAddress { get; set; }

    string DeviceAddress { get; set; }

    string DeviceLogin { get; set; }

    string DevicePassword { get; set; }

    string Location { get; set; }

    string FriendlyName { get; set; }

    string Type { get; set; }

    string ModelName { get; set; }

    string DeviceSerialNumber { get; set; }
}
