using System;
using Gardalor.Config.ConfigProviding;
using Gardalor.ConfigProviding;

/// <summary>
/// The address ("http://host:port") at which a server's HTTP API answers: the given host, on this server's client-server
/// port. The server's settings cache is its single-server configuration (SingleServerConfigModifier), whose port the
/// client-server manager listens on; a cache that is only a cache gives the port of the settings it holds.
/// </summary>
public class ProviderUriFactory
{
	private readonly IServerSettingsCache _serverSettingsCache;

	public ProviderUriFactory(IServerSettingsCache serverSettingsCache)
	{
		if (serverSettingsCache == null)
			throw new ArgumentNullException(nameof(serverSettingsCache));
		_serverSettingsCache = serverSettingsCache;
	}

	public string CreateToServer(string host)
	{
		int port;
		var configReader = _serverSettingsCache as ISingleServerConfigReader;
		if (configReader != null)
			port = configReader.GetServerPort();
		else
		{
			var settings = _serverSettingsCache.GetCachedServerSettings();
			if (settings == null)
				throw new InvalidOperationException("The server's settings are not read yet: its port is unknown.");
			port = settings.ServerPort;
		}
		return new UriBuilder(Uri.UriSchemeHttp, host, port).Uri.GetLeftPart(UriPartial.Authority);
	}
}
