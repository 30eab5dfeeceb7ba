/// <summary>
/// Read-write device description: identity strings such as vendor, model, firmware, hardware, MAC
/// address and serial number, plus location, type, comment, and enabled and connected flags.
/// </summary>
public interface IDeviceInfo
{
    string Description { get; set; }
    string Vendor { get; set; }
    bool IsEnabled { get; set; }
    bool IsConnected { get; set; }
    string Address { get; set; }
    string Name { get; set; }
    string ModelName { get; set; }
    string FirmwareVersion { get; set; }
    string HardwareVersion { get; set; }
    string MacAddress { get; set; }
    string Location { get; set; }
    string SerialNumber { get; set; }
    string Type { get; set; }
    string Comment { get; set; }
}
