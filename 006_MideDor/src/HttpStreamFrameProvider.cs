using System;

using Gardalor.RealTimeFrameProviding;
using System.Threading;

using System.IO;

using System.Net;

/// <summary>
/// Реализация поставщика видеопотока с камеры по HTTP.
/// </summary>
public abstract class HttpStreamFrameProvider : LegacyFrameProvider
{
	/// <summary>
	/// Запрос на получение потока.
	/// </summary>
	protected HttpWebRequest Request;

	/// <summary>
	/// Ответ на запрос для получения потока.
	/// </summary>
	protected HttpWebResponse Response;

	/// <summary>
	/// Стрим с данными потока.
	/// </summary>
	protected Stream ResponseStream;

	/// <summary>
	/// Таймаут HTTP-запроса в миллисекундах.
	/// </summary>
	protected int TimeoutMilliseconds;
	
	/// <summary>
	/// Конструктор поставщика.
	/// </summary>
	/// <param name="conParams">Параметры соединения.</param>
	/// <param name="subParams">Параметры клиентского подключения.</param>
	public HttpStreamFrameProvider(ConnectionParameters conParams,
	                               SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		// Base timeout is 15000 ms; ArduinoDeviceType devices get three times that, 45000 ms.
		TimeoutMilliseconds = 15000;
		if (IsNarrow)
		{
			TimeoutMilliseconds *= 3;
		}			
	}

	/// <summary>
	/// Установка соединения.
	/// </summary>
	/// <returns>Возвращает признак успешного подключения.</returns>
	protected override bool OpenStream(CancellationToken token)
	{
		// Every new connection starts a fresh stream id and zero timestamps for both frames and
		// metadata.
		sessionId = Guid.NewGuid();
		startTicks = 0L;
		streamId = Guid.NewGuid();
		endTicks = 0L;
		
		LogFacade.LogDebugMessage("Установка HTTP-соединения с хостом. GET-запрос: " + auxiliaryLabel);
		
		// Подготовка ресурсов для приёма потока.
		Request = (HttpWebRequest)WebRequest.Create(auxiliaryLabel);
		Request.Method = "GET";
		Request.UserAgent = QueryStringHelper.ProductName;
		// Timeout limits waiting for the response, ReadWriteTimeout limits each read of the body,
		// so a stalled stream also fails after the same interval.
		Request.Timeout = TimeoutMilliseconds;
		Request.ReadWriteTimeout = TimeoutMilliseconds;
		if (UrlQueryBuilder.DoNotUseProxy)
		{
			// Обходим прокси-сервер при получении видеопотока.
			Request.Proxy = null;
		}
		// The Authorization header is added only when a user name or password is set; with both
		// empty the request goes without authentication.
		if (!string.IsNullOrEmpty(credentials.UserName) ||
		    !string.IsNullOrEmpty(credentials.Password))
		{
			// Добавление учётных параметров для аутентификации.
			string credentials = AuthenticationHelper.ComputeBasicAuthToken(this.credentials.UserName, this.credentials.Password);
			Request.Headers.Add(HttpRequestHeader.Authorization, string.Format("Basic {0}", credentials));
		}

		// Получение ответа для создания потока.
		Response = (HttpWebResponse)Request.GetResponse();
		// Success is returned once headers arrive; GetResponse throws on network errors and HTTP
		// error statuses rather than returning false.
		ResponseStream = Response.GetResponseStream();
		return    true;
	}

	/// <summary>
	/// Закрытие соединения.
	/// </summary>
	protected override void ClearSources()
	{
		if (Request != null)
		{
			// Abort comes first so that a read blocked on the response stream is broken off before
			// the stream and response are closed.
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
}
