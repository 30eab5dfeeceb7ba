using Gardalor.Config.ConfigProviding;

/// <summary>
/// Gives the raw request processors what they need of this video server: where its gateway is, and where its own
/// HTTP API answers (StreamsStatisticsService).
/// </summary>
public class VideoServerProvider
{
	private readonly GatewayAddressProvider _gatewayAddressProvider;
	private readonly ProviderUriFactory _providerUriFactory;

	public VideoServerProvider(IServerSettingsCache serverSettingsCache)
	{
		_gatewayAddressProvider = new GatewayAddressProvider(serverSettingsCache);
		_providerUriFactory = new ProviderUriFactory(serverSettingsCache);
	}

	public ProviderUriFactory GetProviderUriFactory()
	{
		return _providerUriFactory;
	}

	public GatewayAddressProvider GetGatewayAddressProvider()
	{
		return _gatewayAddressProvider;
	}
}
