/*
 * Opens an HTTP GET connection to the address held in auxiliaryLabel and exposes the response body
 * as ResponseStream for derived frame providers to read. OpenStream builds the request with a
 * single timeout for both connecting and reading, bypasses the proxy when configured, and adds a
 * Basic authorization header when credentials exist. ClearSources aborts the request and closes
 * the stream and the response, nulling each field so the next OpenStream starts from nothing.
 */
using System;
using System.IO;
using System.Threading;
using System.Net;

using Gardalor.RealTimeFrameProviding;

/// <summary>базовый класс провайдера кадров для запросов HTTP VIDEO</summary>
public abstract class HttpStreamProvider : LegacyFrameProvider
{
    /// <summary>Запрос GET</summary>
    protected HttpWebRequest HttpRequest = null;
    /// <summary>Ответ</summary>
    protected HttpWebResponse HttpResponse = null;
    /// <summary>Входящий поток от ответа</summary>
    protected Stream ResponseStream = null;

    /// <summary>Время установки соединения и получения данных по кадрам</summary>
    protected int RequestTimeout = 15 * 1000;
    
    /// <summary>конструктор базового класса</summary>
    public HttpStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {            
        this.RequestTimeout              = 15 * 1000;//15s
        if ( IsNarrow )
        {
            // With IsNarrow the timeout becomes 45000 ms instead of 15000 ms.
            this.RequestTimeout          *= 3;
        }
    }
    /// <summary>подключение компонента</summary>
    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        // Each open gets a fresh session id and a zeroed tick counter, so values from an earlier
        // connection are not reused.
        this.sessionId                    = Guid.NewGuid();
        this.startTicks                    = 0;
        /* ---------------------------------------------------------------------------------
         * присоединение к потоку видео HTTP */
        LogFacade.LogDebugMessage("Установка HTTP-соединения с хостом. GET-запрос: " + auxiliaryLabel );
        HttpRequest                               = (HttpWebRequest)HttpWebRequest.Create( auxiliaryLabel );
        HttpRequest.Method                         = "GET";
        HttpRequest.UserAgent                      = QueryStringHelper.ProductName;
        HttpRequest.Timeout                        = RequestTimeout;
        HttpRequest.ReadWriteTimeout               = RequestTimeout;
        if ( UrlQueryBuilder.DoNotUseProxy )
        {
             // A null Proxy makes HttpWebRequest connect directly to the host.
             HttpRequest.Proxy                     = null;
        }
        // The header is added when either the user name or the password is non-empty, so a
        // password with an empty user name still authenticates.
        if ( !string.IsNullOrEmpty( credentials.UserName ) || !string.IsNullOrEmpty( credentials.Password ) )
        {
            string encoded_flag = AuthenticationHelper.ComputeBasicAuthToken( credentials.UserName, credentials.Password );
            HttpRequest.Headers.Add( HttpRequestHeader.Authorization, string.Format( "Basic {0}", encoded_flag ) );
        } 
        // GetResponse blocks until headers arrive or the timeout expires; failures surface as
        // exceptions, so true is returned only after a response stream exists.
        HttpResponse                               = (HttpWebResponse) HttpRequest.GetResponse();
        ResponseStream                               = HttpResponse.GetResponseStream();
        return true;
    }
    /// <summary>отключение компонента</summary>
    protected override void ClearSources()
    {
        if (HttpRequest != null)
        {
            HttpRequest.Abort();
            this.HttpRequest     = null;
        }
        if (ResponseStream != null)
        {
            ResponseStream.Close();
            this.ResponseStream     = null;
        }
        if (HttpResponse != null)
        {
            HttpResponse.Close();
            this.HttpResponse     = null;
        }
    }
}
