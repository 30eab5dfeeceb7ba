/*
 * Marks models whose name matches "RNE" through NumberParser.StartsWithIgnoreCase as lacking ONVIF
 * support and gives them soft verification.
 */
using System;
using Gardalor.IpDevices.Discovery;

internal class RneDeviceVerifier : DeviceVerifierBase
{
	public RneDeviceVerifier(Enum deviceType) : base(deviceType)
	{
	}

	public override VerificationType GetVerificationType(DeviceInformation deviceInformation)
	{
		if (NumberParser.StartsWithIgnoreCase(deviceInformation.ModelName, "RNE"))
		{
			deviceInformation.SupportsOnvif = false;
			return VerificationType.Soft;
		}
		return VerificationType.Normal;
	}
}
