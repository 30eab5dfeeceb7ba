/// <summary>
/// Supplies a device name as a string through one parameterless call.
/// </summary>
public interface IDeviceNameProvider
{
    string GetName();
}
