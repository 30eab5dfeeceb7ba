/*
 * Serves raw "site" requests by sending them on to a gateway address. ProcessRequest sends an
 * action notification first. It answers 403 when the settings forbid the gateway, and 404 when no
 * gateway address resolves for the request's host. Otherwise it either reverse-proxies the request
 * through ProxyToGateway or, when settings forbid proxying, redirects the client to the gateway. A
 * hop counter kept in a request header stops a request from looping back through the gateway.
 * Missing server settings allow both the gateway and proxying.
 */
using System;
using System.IO;
using System.Net;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.Network;
using Gardalor.Util;

[RawRequestProcessorRegInfoAttribute(NeedAuth = false, NeedLicense = false, RequestName = "site", RequestProcessorType = typeof (RawRequestProcessorBase))]
class RawRequestProcessorBase : RequestProcessorBase {
    /// <summary>
    /// Highest hop count accepted from the rawrequestlifetime header: a request that arrives with 5
    /// or more is rejected as a loop.
    /// </summary>
    const int MaxRawRequestLifeTime = 4;
    readonly PlatformServicesProvider _platformServicesProvider;
    readonly VideoServerProvider _videoServerProvider;
    readonly ServerSettings _serverSettings;
    /// <summary>
    /// Base timeout in milliseconds; proxying waits twice this, 30000 ms unless a subclass changes
    /// it.
    /// </summary>
    protected int _requestTimeout = 15000;

    public RawRequestProcessorBase(PlatformServicesProvider platformServicesProvider, IServerSettingsCache serverSettingsCache, VideoServerProvider videoServerProvider) {
        _platformServicesProvider = platformServicesProvider;
        _videoServerProvider = videoServerProvider;
        // Settings are fetched once here, and both gateway checks in ProcessRequest read this one
        // instance.
        _serverSettings = serverSettingsCache.GetCachedServerSettings();
    }

    protected override void SetResponseHeaders() {
        // Lets a browser page on any origin, sending any headers, call this endpoint.
        GetResponse().AddHeader("Access-Control-Allow-Origin", "*");
        GetResponse().AddHeader("Access-Control-Allow-Headers", "*");
    }

    public override void ProcessRequest() {
        HttpControlNotificator.SendActionNotification("HttpSiteVideo");

        if (_serverSettings != null && _serverSettings.GatewaySettings.ForbidGateway) {
            HttpProxyHelper.SendStatus(GetContext().GetResponse(), HttpStatusCode.Forbidden, "SymeZo is forbidden");
            return;
        }
        GatewayAddressProvider externalVideoServer = _videoServerProvider.GetGatewayAddressProvider();
        string host = UrlHelper.GetHostFromUrl(GetRequest().GetUrl().ToString());
        string info = externalVideoServer.GetGatewayAddress(host);
        if (String.IsNullOrEmpty(info)) {
            LoggerFactory.LogError($"Ошибка получения адреса SymeZo, возможно приложение не работает. Закрываем запрос.");
            HttpProxyHelper.SendStatus(GetContext().GetResponse(), HttpStatusCode.NotFound, "SymeZo not found");
            return;
        }
        // A null settings object counts as proxy allowed, so only explicit ForbidProxy leads to
        // the redirect branch.
        if (_serverSettings == null || !_serverSettings.GatewaySettings.ForbidProxy) {
            ProxyToGateway(info);
        }
        else {
            // The body is not forwarded on a redirect, so the input stream is closed before
            // answering.
            GetRequest().GetInputStream().Close();
            GetResponse().Redirect(info + GetRequest().GetRawUrl());
        }
    }

    private void ProxyToGateway(string info) {
        string rawRequestLifeTimeParameter = "rawrequestlifetime";
        // A missing or non-numeric header leaves lifeTime at 0. Example: header "4" passes the
        // check and is forwarded as "5", and a request coming back with "5" then throws.
        int.TryParse(GetRequest().GetHeaders()[rawRequestLifeTimeParameter], out var lifeTime);
        if (lifeTime > MaxRawRequestLifeTime) {
            var msg = $"Обнаруженно зацикливание запроса на гейтвей, lifetime = {lifeTime}";
            LoggerInstance.LogError(msg);
            throw new ServerRequestException(msg);
        }
        lifeTime++;
        GetRequest().GetHeaders()[rawRequestLifeTimeParameter] = lifeTime.ToString();

        PlatformServices reverseProxyClient = _platformServicesProvider.GetReverseProxyClient();
        try {
            // Only WebException and IOException are swallowed (logged at debug); any other failure
            // propagates to the caller.
            HttpProxyHelper.ProxyRequest(GetContext(), reverseProxyClient, info, _requestTimeout * 2, System.Threading.CancellationToken.None);
        }
        catch (WebException ex) {
            LoggerInstance.LogDebug(ex.Message);
        }
        catch (IOException ex) {
            LoggerInstance.LogDebug(ex.Message);
        }
    }
}
