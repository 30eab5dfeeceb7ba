/*
 * Opens one HTTP GET connection for a frame source and exposes the response body as a stream for
 * the inherited frame reading. The constructor fixes a single timeout for both connecting and
 * reading. OpenStream builds the request from auxiliaryLabel, adds Basic authorization when
 * credentials are present, and blocks until the response arrives. ClearSources releases request,
 * stream and response so a later OpenStream starts from a fresh set.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

public abstract class HttpGetFrameProvider : LegacyFrameProvider
{
    #region *************************** ОБЪЯВЛЕНИЕ ПЕРЕМЕННЫХ ***************************************

    /// <summary>
    /// Request, Response and ResponseStream are filled together by OpenStream and released together
    /// by ClearSources.
    /// </summary>
    protected HttpWebRequest Request;
    protected HttpWebResponse Response;
    protected Stream ResponseStream;
    protected int TimeoutMilliseconds;

    #endregion

    #region *************************** КОНСТРУКТОР КЛАССА ******************************************

    public HttpGetFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // 15000 ms by default; when IsNarrow is set it becomes 45000 ms.
        TimeoutMilliseconds = 15000;
        if (IsNarrow)
        {
            TimeoutMilliseconds *= 3;
        }
    }

    #endregion

    #region *************************** УСТАНОВКА СЕТЕВОГО СОЕДИНЕНИЯ **********************************

    /// <summary>
    /// Установка клиент-серверного соединения
    /// </summary>
    /// <param name="cancellationToken">Токен отмены</param>
    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        // создаем новый идентификатор соединения
        sessionId = Guid.NewGuid();
        startTicks = 0;

        #region УСТАНОВКА ИНФОРМАЦИОННОГО СООБЩЕНИЯ
        LogFacade.LogDebugMessage("Установка HTTP-соединения с хостом. GET-запрос: " + auxiliaryLabel);
        #endregion

        #region ВЫПОЛНЕНИЕ GET-ЗАПРОСА И ЕГО ОБРАБОТКА
        Request = (HttpWebRequest)WebRequest.Create(auxiliaryLabel);
        Request.Method = "GET";
        Request.UserAgent = QueryStringHelper.ProductName;
        // The same value bounds both the wait for the response and each later read on the body
        // stream.
        Request.Timeout = TimeoutMilliseconds;
        Request.ReadWriteTimeout = TimeoutMilliseconds;
        if (UrlQueryBuilder.DoNotUseProxy)
        {
            // A null Proxy makes the request connect directly instead of through the default
            // proxy.
            Request.Proxy = null;
        }

        // Either field being non-empty is enough, so a user name with an empty password still
        // sends the header.
        if (!string.IsNullOrEmpty(credentials.UserName) ||
            !string.IsNullOrEmpty(credentials.Password))
        {
            var basic = AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
            Request.Headers.Add(HttpRequestHeader.Authorization, String.Format("Basic {0}", basic));
        }

        // Blocks until the response arrives; a timeout or HTTP error leaves this method as an
        // exception, so it only ever returns true.
        Response = (HttpWebResponse)Request.GetResponse();
        ResponseStream = Response.GetResponseStream();
        #endregion

        return true;
    }
    #endregion

    #region *************************** ВНУТРЕННЯЯ ПРОЦЕДУРА ЗАКРЫТИЯ СОЕДИНЕНИЯ ***********************

    /// <summary>
    /// Внутренняя процедура закрытия сетевого соединения
    /// </summary>
    protected override void ClearSources()
    {
        if (Request != null)
        {
            // Abort comes first so a request still in progress stops before the stream and
            // response are closed; each field is nulled so a repeated call skips it.
            Request.Abort();
            Request = null;
        }

        if (ResponseStream != null)
        {
            ResponseStream.Close();
            ResponseStream = null;
        }

        if (Response != null)
        {
            Response.Close();
            Response = null;
        }
    }
    #endregion
}
