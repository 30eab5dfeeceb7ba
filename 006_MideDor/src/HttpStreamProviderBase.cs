/*
 * Opens a long-lived HTTP GET to ContentBase and exposes the response body through ResponseStream
 * for derived frame readers. Connect gives the stream a new StreamId, zeroes the timestamp,
 * applies timeouts, the proxy setting and Basic credentials, then blocks until response headers
 * arrive. Disconnect releases the request, stream and response, nulling each so repeated calls do
 * nothing extra.
 */
using System;
using System.Net;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

public abstract class HttpStreamProviderBase : FrameProviderBase3
{
    // Подключения
    protected HttpWebRequest Request;
    protected HttpWebResponse _httpResponse;
    protected System.IO.Stream ResponseStream;

    // Таймаут получения очередного пакета данных от IP-камеры.
    protected int TimeoutMs = 15 * 1000;

    public HttpStreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // MJPEG CGI streams get triple the timeout: 15000 ms becomes 45000 ms.
        if (base.IsMjpegCgiStream())
            TimeoutMs *= 3;
    }

    protected override bool Connect(CancellationToken token)
    {
        StreamId = Guid.NewGuid();

        FrameTimestamp = 0L;

        Logger.Log("Установка HTTP-соединения с хостом. GET-запрос: " + ContentBase);

        Request = (HttpWebRequest)WebRequest.Create(this.ContentBase);

        //
        // GET-Запрос
        //
        Request.Method = "GET";
        Request.UserAgent = ClientInfo.UserAgent;
        // Timeout bounds GetResponse, while ReadWriteTimeout bounds each later read from
        // ResponseStream.
        Request.Timeout = TimeoutMs;
        Request.ReadWriteTimeout = TimeoutMs;

        if (ClientInfo.NoProxyForRtp())
        {
            // Отключим прокси.
            Request.Proxy = null;
        }

        // использование элементов HTTP-аутентификации
        if (!string.IsNullOrEmpty(Credentials2.UserName) || !string.IsNullOrEmpty(Credentials2.Password))
        {
                // The header is added when either the user name or the password is non-empty.
                string encoded = AuthenticationHelper.ComputeBasicAuthToken(Credentials2.UserName, Credentials2.Password);
                Request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", encoded));
            }

        //
        // GET-Ответ
        //
        _httpResponse = (HttpWebResponse)Request.GetResponse();
        ResponseStream = _httpResponse.GetResponseStream();

        return true;
    }

    protected override void Disconnect()
    {
        if (Request != null)
        {
            Request.Abort();
            Request = null;
        }
        if (ResponseStream != null)
        {
            ResponseStream.Close();
            ResponseStream = null;
        }
        if (_httpResponse != null)
        {
            _httpResponse.Close();
            _httpResponse = null;
        }
    }
}
