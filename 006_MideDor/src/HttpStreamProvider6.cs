/*
 * Opens an HTTP GET stream to the address in auxiliaryLabel for a LegacyFrameProvider and later
 * releases it. OpenStream starts a new session and sets the request and read-write timeouts. It
 * drops the proxy when configured and adds a Basic authorization header when a user name or
 * password is set, then keeps the response and its stream in fields. ClearSources aborts the
 * request, closes the stream and response, and nulls each field, so a second call does nothing.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;

using Gardalor.RealTimeFrameProviding;

using MideDor.DevCon.Vivotek.Basic.Parser;
using MideDor.DevCon;

public abstract class HttpStreamProvider6 :
    LegacyFrameProvider
{
    protected HttpWebRequest HttpRequest;
    protected HttpWebResponse _webResponse;
    protected Stream ResponseStream;
    protected int TimeoutMs;

    public HttpStreamProvider6(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // 15 seconds, tripled to 45 seconds when IsNarrow is set.
        TimeoutMs = 15000;

		if (IsNarrow)
		{
			TimeoutMs *= 3;
		}
    }

    protected override bool OpenStream(CancellationToken c)
    {
        sessionId = Guid.NewGuid();
        startTicks = 0;

        LogFacade.LogDebugMessage("Установка HTTP-соединения с хостом. GET-запрос: "
            + auxiliaryLabel);
        HttpRequest = (HttpWebRequest)WebRequest.Create(auxiliaryLabel);
        HttpRequest.Method = WebRequestMethods.Http.Get;
        HttpRequest.UserAgent = QueryStringHelper.ProductName;
        HttpRequest.Timeout = TimeoutMs;
        HttpRequest.ReadWriteTimeout = TimeoutMs;

        if (UrlQueryBuilder.DoNotUseProxy)
            HttpRequest.Proxy = null;//отключить использование прокси

        if (!string.IsNullOrEmpty(credentials.UserName) || !string.IsNullOrEmpty(credentials.Password))
        {
            string code = AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
            HttpRequest.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", code));
        }

        // GetResponse throws a WebException on failure or timeout, so the method returns true only
        // when a response arrived.
        _webResponse = (HttpWebResponse)HttpRequest.GetResponse();
        ResponseStream = _webResponse.GetResponseStream();

        return true;
    }

    protected override void ClearSources()
    {
        if (HttpRequest != null)
        {
            HttpRequest.Abort();
            HttpRequest = null;
        }
        if (ResponseStream != null)
        {
            ResponseStream.Close();
            ResponseStream = null;
        }
        if (_webResponse != null)
        {
            _webResponse.Close();
            _webResponse = null;
        }
    }
}
