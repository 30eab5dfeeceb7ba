/*
 * Handles three kinds of unauthenticated requests. A request with no name gets the base default
 * processing, while "site" and "mobile" requests are forwarded to a gateway. SiteRequestProcessor
 * reads the cached server settings once, when it is constructed. For each request it finds the
 * gateway address for the local interface the request arrived on. It then either proxies the
 * request to that address with a 15-second timeout or sends the client an HTTP redirect.
 * MobileRequestProcessor inherits all of this and differs only by its registration name.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;

/// <summary>
/// Обработчик запросов без имени
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "", RequestProcessorType = typeof(DefaultRawRequestProcessor))]
internal class DefaultRawRequestProcessor : RequestProcessorBase
{
	public override void ProcessRequest()
	{
		base.ProcessDefault();
	}
}

/// <summary>
/// Класс для перенаправления на порту отвечающему за раздачу mobile-ответов
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "mobile", RequestProcessorType = typeof(MobileRequestProcessor))]
internal class MobileRequestProcessor : SiteRequestProcessor
{
	public MobileRequestProcessor(PlatformServicesProvider platformServicesProvider,
		IServerSettingsCache serverSettingsCache)
		: base(platformServicesProvider, serverSettingsCache)
	{
	}
}

/// <summary>
/// Класс для перенаправления запроса на шлюз
/// </summary>
[RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "site", RequestProcessorType = typeof(SiteRequestProcessor))]
internal class SiteRequestProcessor : RequestProcessorBase
{
	private readonly PlatformServicesProvider _platformServicesProvider;
	private readonly ServerSettings _serverSettings;
	/// <summary>
	/// Protected, so derived processors can change the timeout passed to the proxy processor.
	/// </summary>
	protected int proxyTimeoutMs = 15000;

	public SiteRequestProcessor(PlatformServicesProvider platformServicesProvider,
		IServerSettingsCache serverSettingsCache)
	{
		_platformServicesProvider = platformServicesProvider;
		_serverSettings = serverSettingsCache.GetCachedServerSettings();
	}

	public override void ProcessRequest()
	{
		// Null settings count as gateway allowed.
		if (_serverSettings != null && _serverSettings.GatewaySettings.ForbidGateway)
		{
			new RequestProcessorBase(HttpContextHolder, "SymeZo is forbidden")
				.ProcessRequest();
			return;
		}

		var networkInterface = GatewayResolverFactory.GetNetworkInterface();
		// The IPv6 loopback is mapped to the IPv4 loopback string before the gateway lookup.
		var address = HttpRequestContext.LocalEndPoint.Address.Equals(IPAddress.IPv6Loopback)
			?
				IPAddress.Loopback.ToString()
			:
				HttpRequestContext.LocalEndPoint.Address.ToString();

		var gatewayAddress = networkInterface.GetGatewayAddress(address);

		if (string.IsNullOrEmpty(gatewayAddress))
		{
			LoggerFactory.LogError("Ошибка получения адреса SymeZo, возможно приложение не работает. Закрываем запрос.");
			new RequestProcessorBase(HttpContextHolder, "SymeZo not found")
				.ProcessRequest();
			return;
		}

		// Proxying is the default. The redirect below is used only when settings exist and
		// ForbidProxy is set.
		if (_serverSettings == null || !_serverSettings.GatewaySettings.ForbidProxy)
		{
			new RedirectToProxyRequestProcessor(_platformServicesProvider, HttpContextHolder, gatewayAddress, proxyTimeoutMs)
				.Process();
			return;
		}

		// The body is closed unread because the redirect answers without it.
		HttpRequestContext.InputStream.Close();
		HttpResponse.Redirect(gatewayAddress + HttpRequestContext.RawUrl);
	}
}
