/*
 * Base for sources that read frames from the body of one HTTP GET response. OpenStream builds and
 * sends the request and keeps the request, response and response stream in protected fields for
 * derived classes to read. ClearSources aborts and closes them.
 */
using System;
using System.Net;
using System.IO;

public abstract class HttpFrameSourceBase : LegacyFrameProvider
{
    protected HttpWebRequest request;
    protected HttpWebResponse webResponse;
    protected Stream responseStream;
    protected int timeoutMs = 15000;

    public HttpFrameSourceBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
        // Narrow sources get three times the timeout: 45000 ms instead of 15000 ms, used for both
        // connecting and reading.
        if (IsNarrow)
            timeoutMs *= 3;
    }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        sessionId = Guid.NewGuid();
        startTicks = 0;
        LogFacade.LogDebugMessage($"Установка HTTP-соединения с хостом. GET-запрос: {auxiliaryLabel}");
        request = (HttpWebRequest)WebRequest.Create(auxiliaryLabel);
        request.Method = "GET";
        request.UserAgent = QueryStringHelper.ProductName;
        request.Timeout = timeoutMs; // Таймаут на соединение
        request.ReadWriteTimeout = timeoutMs; // Таймаут на чтение из потока


        // System proxies are switched off when the server is set to use none.
        if (UrlQueryBuilder.DoNotUseProxy)
        {
            // работа в группах
            request.Proxy = null; // отключение системных прокси-серверов
        }

        // авторизация
        if (!string.IsNullOrEmpty(credentials.UserName) || !string.IsNullOrEmpty(credentials.Password))
        {
            // Reached when either the user name or the password is non-empty; the pair is encoded
            // by the helper and sent as a Basic Authorization header.
            string credentials = AuthenticationHelper.ComputeBasicAuthToken(this.credentials.UserName, this.credentials.Password);
            request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", credentials));
        }

        // Соединение
        webResponse = (HttpWebResponse)request.GetResponse();
        // GetResponse blocks up to the timeout and throws WebException on failure or an error
        // status, so reaching this line means the response is open.
        responseStream = webResponse.GetResponseStream();
        return true;
    }

    protected override void ClearSources()
    {
        // Each field is set to null after release, so a repeated call does nothing.
        if (request != null)
        {
            request.Abort();
            request = null;
        }
        if (responseStream != null)
        {
            responseStream.Close();
            responseStream = null;
        }
        if (webResponse != null)
        {
            webResponse.Close();
            webResponse = null;
        }
    }
}
