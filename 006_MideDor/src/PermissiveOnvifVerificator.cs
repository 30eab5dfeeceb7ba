using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;

/// <summary>
/// Вариант проверщика для OnvifDeviceFinder, принимающий любое устройство
/// </summary>
public class PermissiveOnvifVerificator : OnvifDeviceVerificator
{
	public PermissiveOnvifVerificator() : base(null, null, RegexVerificationFlags.None)
	{
	}

	/// <summary>
	/// Ignores the device data and the base regexes, so every device passes verification.
	/// </summary>
	public override VerificationType IdentifyDevice(DeviceInformation deviceInformation)
	{
		return VerificationType.Allowed;
	}
}
