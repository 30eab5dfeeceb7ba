/*
 * Opens an HTTP GET stream to the address held in auxiliaryLabel, for derived providers that read
 * frames from responseStream, and releases it again. OpenStream sets timeouts, an optional proxy
 * bypass and Basic authentication before waiting for the response. ClearSources aborts and closes
 * what OpenStream created.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

/// <summary>  Провайдер кадров, использующий стандартные .Net'овские классы веб-запросов
/// </summary>
public abstract class HttpStreamSource2 : LegacyFrameProvider
{
    #region Properties (9)

    /// <summary>  Запрос
    /// </summary>
    protected HttpWebRequest request;

    /// <summary>  Ответ
    /// </summary>
    protected HttpWebResponse response;

    /// <summary>  Подключение
    /// </summary>
    protected Stream responseStream;

    /// <summary>  Таймаут
    /// </summary>
    protected int timeoutMs;

    #endregion Properties

    #region Constructors (1)

    /// <summary> Создает новый объект <see cref="HttpStreamSource2"/>. </summary>
    /// <param name="conParams">Параметры подключения</param>
    public HttpStreamSource2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        timeoutMs = 15000; // 15 sec
        // IsNarrow triples the limit to 45 seconds.
        if (IsNarrow) timeoutMs *= 3;
    }

    #endregion Constructors

    #region Methods (3)

    // Protected Methods (3)

    /// <summary> Устанавливает соединение </summary>
    protected override bool OpenStream(CancellationToken cancToken)
    {
        // Each connection attempt gets a fresh session id and a reset tick counter.
        sessionId = Guid.NewGuid();
        startTicks = 0;

        LogFacade.LogDebugMessage("Установка HTTP-соединения с хостом. GET-запрос: " + auxiliaryLabel);

        request = (HttpWebRequest)WebRequest.Create(auxiliaryLabel);
        request.Method = "GET";
        request.UserAgent = QueryStringHelper.ProductName;
        // Timeout limits the wait for the response, and ReadWriteTimeout limits each later read
        // from responseStream.
        request.Timeout = timeoutMs;
        request.ReadWriteTimeout = timeoutMs;

        if (UrlQueryBuilder.DoNotUseProxy)
        {
            request.Proxy = null;   // Prevents Automatic Proxy Detection http://msdn.microsoft.com/en-us/library/5awad5x6(v=vs.90).aspx
        }
        // The header is sent when either the name or the password is non-empty.
        if (!string.IsNullOrEmpty(credentials.UserName) || !string.IsNullOrEmpty(credentials.Password))
        {
            string s = AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
            request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", s));
        }
        // GetResponse throws on HTTP errors or timeout, so the method returns true only once a
        // stream is open.
        response = (HttpWebResponse)request.GetResponse();
        responseStream = response.GetResponseStream();

        return true;
    }

    /// <summary> Метод закрывает ресурсы. </summary>
    protected override void ClearSources()
    {
        if (request != null)
        {
            // Aborting first cancels any pending read before the stream and response are closed.
            // Setting each field to null makes a second call skip it.
            request.Abort();
            request = null;
        }

        if (responseStream != null)
        {
            responseStream.Close();
            responseStream = null;
        }

        if (response != null)
        {
            response.Close();
            response = null;
        }
    }
    #endregion Methods
}
