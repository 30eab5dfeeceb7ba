using Gardalor.Config.ConfigProviding;

/// <summary>
/// Gives the raw request processors what they need of this video server: where its gateway is, and where its own
/// HTTP API answers (StreamsStatisticsService), and the running server's own settings (ServerSettingsRequestProcessor).
/// </summary>
public class VideoServerProvider : IVideoServerProvider
{
	private readonly GatewayAddressProvider _gatewayAddressProvider;
	private readonly ProviderUriFactory _providerUriFactory;
	private readonly IServiceLocator _services;

	public VideoServerProvider(IServerSettingsCache serverSettingsCache, IServiceLocator services)
	{
		_services = services;
		_gatewayAddressProvider = new GatewayAddressProvider(serverSettingsCache);
		_providerUriFactory = new ProviderUriFactory(serverSettingsCache);
	}

	/// <summary>The settings object the running server holds (ServerContext.ServerSettings, as CheckLogicDriveRequestProcessor
	/// reads it), not a copy: drive statuses set on it are the server's.</summary>
	public Gardalor.Config.ServerSettings GetServerSettings()
	{
		return ServerContext.ServerSettings;
	}

	/// <summary>The running server takes and saves new settings (ServerHost.SetNewServerSettings).</summary>
	public void SetNewServerSettings(Gardalor.Config.ServerSettings settings)
	{
		ServerContext.GetInstance().SetNewServerSettings(settings);
	}

	/// <summary>The running server's id and archive (090's smart assistant reads its fragments).</summary>
	public System.Guid ServerUid => ServerContext.GetServerId();

	public ArchiveReader ArchiveReader => ServerContext.GetArchiveReader();

	/// <summary>This server is an analytics server (its entry of its configuration, SecServer.VideoAnalyticsServer): it
	/// takes the cameras other servers send it to analyse; a server that is not one archives them.</summary>
	public bool IsVideoServer()
	{
		var reader = _services.Resolve<Gardalor.ConfigProviding.ISingleServerConfigReader>();
		var server = reader.TryGetSingleServerConfig()?.Config?.GetServer(reader.TryGetServerId());
		return server != null && server.IsVideoAnalyticsServer();
	}

	/// <summary>This server is a mobile (vehicle) server: nothing in the configuration marks one, so no server is.</summary>
	public bool IsServerMobile => false;

	public ProviderUriFactory GetProviderUriFactory()
	{
		return _providerUriFactory;
	}

	public GatewayAddressProvider GetGatewayAddressProvider()
	{
		return _gatewayAddressProvider;
	}
}
