using Gardalor;
using Gardalor.MobilePush;

/// <summary>
/// The server's mobile push devices as the smart assistant registers its users' phones.
/// </summary>
internal interface IMobilePushDeviceProvider : IService
{
	/// <summary>Keeps the device (known by its token) with the user now signed in on it.</summary>
	void UpdateMobilePushDeviceForUser(MobilePushDeviceInfo device);

	/// <summary>Subscribes the device to the server's push notifications.</summary>
	void RegisterUserAtMobilePush(MobilePushDeviceInfo device);
}

/// <summary>
/// The assistant's phones in the server's device registry (the devices the push sender sends to), known by their tokens.
/// </summary>
internal class MobilePushDeviceProvider : IMobilePushDeviceProvider
{
	private readonly IMobilePushDeviceRegistry _deviceRegistry;

	public MobilePushDeviceProvider(IMobilePushDeviceRegistry deviceRegistry)
	{
		_deviceRegistry = deviceRegistry;
	}

	public void UpdateMobilePushDeviceForUser(MobilePushDeviceInfo device)
	{
		// The registry replaces the entry of the same token, so the device's user is the new one.
		if (_deviceRegistry.IsDeviceRegistered(device))
			_deviceRegistry.AddDevice(device);
	}

	public void RegisterUserAtMobilePush(MobilePushDeviceInfo device)
	{
		if (!_deviceRegistry.IsDeviceRegistered(device))
			_deviceRegistry.AddDevice(device);
	}
}
