using System;
using Gardalor.Config.ConfigProviding;

/// <summary>
/// Where the server's gateway (SymeZo) answers: on the server's own computer, on the port of the server's gateway
/// settings.
/// </summary>
public class GatewayAddressProvider
{
	private readonly IServerSettingsCache _serverSettingsCache;

	public GatewayAddressProvider(IServerSettingsCache serverSettingsCache)
	{
		if (serverSettingsCache == null)
			throw new ArgumentNullException(nameof(serverSettingsCache));
		_serverSettingsCache = serverSettingsCache;
	}

	/// <summary>
	/// The gateway's address ("http://host:port") for a request that came to the server by the host; null while the
	/// server has no settings or its settings name no gateway port.
	/// </summary>
	public string GetGatewayAddress(string host)
	{
		var settings = _serverSettingsCache.GetCachedServerSettings();
		if (settings == null || settings.GatewaySettings == null || settings.GatewaySettings.Port <= 0 || string.IsNullOrEmpty(host))
			return null;
		return new UriBuilder(Uri.UriSchemeHttp, host, settings.GatewaySettings.Port).Uri.GetLeftPart(UriPartial.Authority);
	}
}
