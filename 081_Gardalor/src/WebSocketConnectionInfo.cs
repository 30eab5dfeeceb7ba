/*
 * Turns the HTTP server URLs and login credentials it is given into a value object holding
 * matching WebSocket URLs, and compares two such objects by value. The constructor validates both
 * inputs, stores the HTTP URLs and derives the WebSocket ones once. Each WebSocket URL keeps the
 * host and port of its HTTP URL, switches to ws or wss and always points at the /webapi/ws path.
 */
using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.Util;

public class WebSocketConnectionInfo : IEquatable<WebSocketConnectionInfo>
{
    private readonly ServerUrls _webSocketUrls;
    private readonly ServerUrls _httpServerUrls;
    private readonly string _login;
    private readonly string _password;

    public WebSocketConnectionInfo(ServerUrls httpServerUrls, AuthInfo authInfo)
    {
        // Both inputs are checked before any field is set, so a half-built object is never
        // returned.
        if (httpServerUrls.IsUrlsNullOrEmpty())
        {
            throw new ArgumentNullException("httpServerUrls");
        }

        if (((object) authInfo) == null)
        {
            throw new ArgumentNullException("authInfo");
        }

        _httpServerUrls = httpServerUrls;
        // The WebSocket URLs are worked out once here and are not recomputed on later reads.
        _webSocketUrls = ConvertHttpToWebsocketUrls(httpServerUrls);
       
        _login = authInfo.UserName;
        _password = authInfo.Password;
    }

    public ServerUrls WebSocketUrls
    {
        get { return _webSocketUrls; }
    }

    public ServerUrls HttpServerUrls
    {
        get { return _httpServerUrls; }
    }

    public string Login
    {
        get { return _login; }
    }

    public string Password
    {
        get { return _password; }
    }

    /// <summary>
    /// HttpServerUrls is not compared directly; two instances match when their derived WebSocket
    /// URLs, login and password are equal, and the string checks are ordinal and case-sensitive.
    /// </summary>
    public bool Equals(WebSocketConnectionInfo other)
    {
        if (((object) other) == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return Equals(WebSocketUrls, other.WebSocketUrls) &&
               this.Login == other.Login &&
               this.Password == other.Password;
    }

    private ServerUrls ConvertHttpToWebsocketUrls (ServerUrls httpServerUrls)
    {
        string localHostAndPort = UrlHelper.GetHostAndPortFromUrl(httpServerUrls.LocalUrl);
        string localWsUrl = String.Format("{0}://{1}/webapi/ws", GetWebSocketScheme(httpServerUrls.LocalUrl), localHostAndPort);

        // Without an external URL, the result carries only the local WebSocket URL.
        if (String.IsNullOrEmpty(httpServerUrls.ExternalUrl))
        {
            return new ServerUrls(localWsUrl);
        }

        string externalHostAndPort = UrlHelper.GetHostAndPortFromUrl(httpServerUrls.ExternalUrl);
        string externalWsUrl = String.Format("{0}://{1}/webapi/ws", GetWebSocketScheme(httpServerUrls.ExternalUrl), externalHostAndPort);

        return new ServerUrls(localWsUrl, externalWsUrl);
    }

    private static string GetWebSocketScheme(string httpUrl)
    {
        // The check ignores case and leading whitespace, and any null or non-https URL falls back
        // to "ws".
        return httpUrl != null && httpUrl.TrimStart().StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            ? "wss"
            : "ws";
    }
}
