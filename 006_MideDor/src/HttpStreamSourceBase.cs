using System;
using System.Net;
using System.IO;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Данные время сессии
/// </summary>
public abstract class HttpStreamSourceBase : LegacyFrameProvider
{
    /// <summary>
    /// Таймаут подключения
    /// </summary>
    protected int timeoutMs;

    /// <summary>
    /// Конструктор
    /// </summary>
    public HttpStreamSourceBase(
        Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
        Gardalor.RealTimeFrameProviding.SubStreamParameters subParams
        ) :
        base(conParams, subParams)
    {
        // таймаут соединения

        timeoutMs = 15000;
        if (IsNarrow)
            timeoutMs *= 3;
    }

    /// <summary>
    /// Установка соединения с хостом
    /// </summary>
    protected override bool OpenStream(CancellationToken cancelToken)
    {
        // генерим GUID
        sessionId = Guid.NewGuid();
        // обнуляем счетчик трафика
        startTicks = 0;

        // открываем соединение
        LogFacade.LogDebugMessage("Установка HTTP-соединения с хостом. GET-запрос: " + auxiliaryLabel);
        request = (HttpWebRequest)HttpWebRequest.Create(auxiliaryLabel);
        request.Method = "GET";
        request.UserAgent = GetUserAgent();
        request.Referer = GetReferer();
        request.Timeout = timeoutMs;
        request.ReadWriteTimeout = timeoutMs;

        if (UrlQueryBuilder.DoNotUseProxy)                
        {
            request.Proxy = null; // Проверка системной конфигурации назначения Proxy-сервера. Отключаем передачу конфигурационных Proxy параметров в режиме отладки.
        }

        //2015-08-24 Авторизация - передача HTTP заголовка при попытке авторизации
        if ((!String.IsNullOrEmpty(credentials.UserName)) || (!String.IsNullOrEmpty(credentials.Password)))
        {
            String authInfo = AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
            request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", authInfo));
        }


        response = (HttpWebResponse)request.GetResponse();
        responseStream = response.GetResponseStream();
        return true;
    }

    // The user agent and referer the GET sends; a camera type may send none (null).
    protected virtual string GetUserAgent() { return QueryStringHelper.ProductName; }
    protected virtual string GetReferer() { return null; }

    /// <summary>
    /// Закрытие соединения
    /// </summary>
    protected override void ClearSources()
    {
        // прибиваем соединение
        // http://technet.microsoft.com/en-us/library/system.net.httpwebrequest.abort(d=VS.80).aspx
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
        if (response != null)
        {
            response.Close();
            response = null;
        }
    }

    /// <summary>
    /// запрос
    /// </summary>
    protected HttpWebRequest request;

    /// <summary>
    /// ответ
    /// </summary>
    protected HttpWebResponse response;

    /// <summary>
    /// поток данных
    /// </summary>
    protected Stream responseStream;
}
