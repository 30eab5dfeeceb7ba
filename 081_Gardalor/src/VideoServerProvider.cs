using Gardalor.Config.ConfigProviding;

/// <summary>
/// Gives the raw request processors what they need of this video server: where its gateway is.
/// </summary>
public class VideoServerProvider
{
	private readonly GatewayAddressProvider _gatewayAddressProvider;

	public VideoServerProvider(IServerSettingsCache serverSettingsCache)
	{
		_gatewayAddressProvider = new GatewayAddressProvider(serverSettingsCache);
	}

	public GatewayAddressProvider GetGatewayAddressProvider()
	{
		return _gatewayAddressProvider;
	}
}
