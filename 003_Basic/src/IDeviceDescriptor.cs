/// <summary>
/// Mutable device record of string properties, including address, string-typed port, model,
/// firmware and credentials, plus enabled and secure flags.
/// </summary>
public interface IDeviceDescriptor
{
    string Description { get; set; }
    string Address { get; set; }
    bool IsEnabled { get; set; }
    bool IsSecure { get; set; }
    string Manufacturer { get; set; }
    string Model { get; set; }
    string FirmwareVersion { get; set; }
    string SerialNumber { get; set; }
    string Location { get; set; }
    string Username { get; set; }
    string Password { get; set; }
    string Port { get; set; }
    string Type { get; set; }
    string Tag { get; set; }
}
