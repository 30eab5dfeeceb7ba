/*
 * Mutable holder for a push device's id, user name and platform, filled from JSON request
 * parameters and mapped to push registration info.
 */
using MessengerBotIntegration.SmartAssistant.RequestParameters;

public class PushDeviceDescriptor
{
	private string _deviceId;
	private string _userName;
	private Platform _platform;

	public string DeviceId
	{
		get => _deviceId;
		set => _deviceId = value;
	}

	public string UserName
	{
		get => _userName;
		set => _userName = value;
	}

	public Platform Platform
	{
		get => _platform;
		set => _platform = value;
	}
}
