/*
 * Sends a request for the site path on to a local gateway. It answers with an error instead when
 * redirection is disabled or no gateway address is found.
 */
using System;
using System.Net;

using Gardalor.ClientServer;

[RawRequestProcessorRegInfo( RequestName="site", RequestProcessorType=typeof(SiteRequestProcessor), NeedAuth=false)]
class SiteRequestProcessor : RequestProcessorBase
{
	protected int requestTimeoutMs = 15 * 1000;   // таймаут ожидания работы шлюза (мс)

	public override void ProcessRequest()
	{
		// проверяем, установлен ли в коммоне режим разрешения запросов к /site перенаправлять:
		if (!ChannelDirectory.IsGatewayRedirectEnabled)
		{
			new RequestProcessorBase(owningProtocol, "SymeZo is forbidden").ProcessRequest();
			return;
		}

		GatewayLocator cfg = GatewayLocatorFactory.Create();
		// An IPv6 loopback local address is replaced by the IPv4 loopback text before the gateway
		// lookup.
		string ip = HttpRequest.LocalEndPoint.Address.Equals(IPAddress.IPv6Loopback) ? IPAddress.Loopback.ToString() : HttpRequest.LocalEndPoint.Address.ToString();
		string gatewayAddress = cfg.GetLocalSymeZoAddress(ip);

		if (string.IsNullOrEmpty(gatewayAddress))
		{
			AppLog.Error("Ошибка получения адреса SymeZo, возможно приложение не работает. Закрываем запрос.");
			new RequestProcessorBase(owningProtocol, "SymeZo not found").ProcessRequest();
			return;
		}

		// Debug builds proxy the request with the 15 s timeout. Other builds close the body and
		// redirect to the gateway address with the raw URL appended unchanged, which keeps the
		// path and query.
		if (ChannelDirectory.IsDebugBuild)
		{
			new ProxyRequestProcessor(owningProtocol, gatewayAddress, requestTimeoutMs).ProcessRequest();
		}
		else
		{
			HttpRequest.InputStream.Close();
			HttpResponse.Redirect(gatewayAddress + HttpRequest.RawUrl);
		}
	}
}
