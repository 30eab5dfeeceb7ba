using System;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.IO;



using MideDor.DevCon.Caldabex.Basic.RTP.Core;



/// <summary>
/// Обеспечивает работу с данными, получаемыми с видеокамер Linksys по протоколу RTP/TCP.
/// </summary>
public abstract class RtspTcpSession2 : RtspSessionBase5
{
	/// <summary>
	/// Сокет RTSP-сервера.
	/// </summary>
	protected TcpClient Socket;

	#region Общедоступные конструкторы и методы

	/// <summary>
	/// Конструктор - создает новый экземпляр класса <see cref="RtspTcpSession2">RtspTcpSession2</see>.
	/// </summary>
	/// <param name="ip">Ip-адрес сервера.</param>
	/// <param name="host">Имя сервера.</param>
	/// <param name="streamingType">Тип потока - видео и аудио, только видео или только аудио.</param>
	/// <param name="url">Url для доступа к данным трансляции.</param>
	/// <param name="interleavedPort">Переходный порт технологии 'interleaved'.</param>
	/// <param name="authorizationData">Данные авторизации закодированы по алгоритму Base64.</param>
	/// <param name="useVideoMessageFormatWithRTPExtension">Флаг, указывающий, что данные с камеры приходят в расширенном формате RTP.</param>
	/// <param name="useStreamTransmitOrConnectStrategy">Флаг, указывающий, что необходимо может использоваться способ
	/// установления соединния 'transmit' или 'connect'. По умолчанию используится только способ 'connect'.</param>
	public RtspTcpSession2(string ip, string host, RtspStreamType streamingType, string url, int interleavedPort, string authorizationData, bool useVideoMessageFormatWithRTPExtension, bool useStreamTransmitOrConnectStrategy)
		: base(ip, host, streamingType, url, interleavedPort, authorizationData, useVideoMessageFormatWithRTPExtension, useStreamTransmitOrConnectStrategy)
	{
	}

	/// <summary>
	/// Отключиться от видеокамеры.
	/// </summary>
	public override bool StopSession()
	{
		// The base session is stopped before the socket is closed, so its result is returned only
		// when closing the socket succeeds; any exception here turns the result into false.
		bool flag = base.StopSession();

		//Закрываем соединение сокета - связь с сервером RTSP
		try
		{
			if (Socket != null)
			{
				// One-millisecond timeouts keep Close from waiting on a peer that has stopped
				// reading or sending.
				Socket.SendTimeout = 1;
				Socket.ReceiveTimeout = 1;

				Socket.Close();
				// Clearing the field lets a second StopSession call skip the close, and makes
				// SendRequest and ReceiveResponse return failure instead of touching a closed
				// client.
				Socket = null;
			}
		}
		catch ( Exception ex )
		{
			Logger.LogError2(ex, "");
			return false;
		}

		return flag;
	}
	#endregion


	#region Установление соединения с RTSP-сервером

	/// <summary>
	/// Устанавливает TCP-соединение с RTSP-сервером.
	/// </summary>
	protected override bool SendOptions()
	{
		try
		{
			//Закрываем предыдущее соединение
			if (Socket != null)
			{
				// Each OPTIONS step opens a fresh TCP connection, so a repeated handshake never
				// reuses a socket left over from an earlier attempt.
				Socket.Close();
				Socket = null;
			}

			//Соединяемся с RTSP-сервером
			Socket = SocketFactory.CreateClient(EnableKeepAlive, EnableAuthentication);
			// Connect blocks until the camera answers or the socket gives up; any failure is
			// caught below and reported as false, not thrown.
			Socket.Connect(Host, Port);
		}
		catch ( Exception exc )
		{
			//Закрываем соединение
			if (Socket != null)
			{
				// A client created by the factory but not connected is closed here so a failed
				// attempt leaves no open handle and no stale Socket value.
				Socket.Close();
				Socket = null;
			}

			Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", exc.ToString()));
			return false;
		}

		return true;
	}

	/// <summary>
	/// Посылает данные серверу.
	/// </summary>
	/// <param name="data">Посылаемые данные.</param>
	/// <param name="type">Тип комманды посылаемых данных.</param>
	/// <returns>Булевый флаг, показывающий результат выполнения операции.</returns>
	protected override bool SendRequest(string data, RtspCommandType type)
	{
		try
		{
			if (Socket != null)
			{
				// GetStream throws on a client that is not connected; that exception is caught
				// below, so the caller only ever sees false.
				if (Socket.GetStream() != null)
				{
					// The stream is owned by the TcpClient and is not disposed here; it stays open
					// for the next request and for the interleaved reader.
					return RtspSessionBase5.WriteRequest(Socket.GetStream(), data, type);
				}
			}

			return false;
		}
		catch ( Exception exc )
		{
			Logger.LogError2(exc, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
			return false;
		}
	}

	/// <summary>
	/// Читает данные со стрима.
	/// </summary>
	/// <param name="count">Количество читаемых байтов.</param>
	/// <param name="type">Тип комманды читаемых данных.</param>
	/// <returns>Данные с камеры.</returns>
	protected override string ReceiveResponse(int count, RtspCommandType type)
	{
		try
		{
			if (Socket != null)
			{
				if (Socket.GetStream() != null)
				{
					// Reading stops at HeaderTerminator or after count bytes; any exception yields
					// null, which callers must treat as a failed step.
					return RtspSessionBase5.ReadResponse(Socket.GetStream(), HeaderTerminator, count, type);
				}
			}

			return null;
		}
		catch ( Exception exc )
		{
			Logger.LogError2(exc, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
			return null;
		}
	}

	/// <summary>
	/// Формирует данные запроса.
	/// </summary>
	/// <returns>Данные запроса.</returns>
	protected override string CreateOptionsRequest()
	{
		string strData;

		// The post-increment makes every request built by this class take the next CSeq, so
		// requests must be built in the order they are sent.
		strData = string.Format(
			  "OPTIONS * RTSP/1.0\r\n" +
			  "CSeq: {0}\r\n" +
			  "User-Agent: {1}\r\n" +
			  "Session: {2}\r\n" +
			  "Authorization: Basic {3}\r\n" +
			  "\r\n",
			SessionState.DefaultTrackCount++,
			ClientInfo.UserAgent,
			SessionState.SessionId,
			BitConverterHelper.ToBase64Ascii(Url + ":" + ControlUrl));

		return strData;
	}

	/// <summary>
	/// Проверяет ответ от RTSP-сервера.
	/// </summary>
	/// <param name="result">Результат, полученный от камеры.</param>
	/// <returns>Булевый флаг, показывающий наличие или отсутствие ошибки.</returns>
	protected override bool ValidateOptionsResponse(string result)
	{
		// The status code is the token after "RTSP/1.0" between spaces, for example "RTSP/1.0 200
		// OK" gives "200". Only exactly 200 is accepted; a non-numeric token makes Convert.ToInt32
		// throw rather than return false.
		string reply = TextParser.GetFieldValue(result, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
		if (reply == string.Empty || Convert.ToInt32(reply) != 200)
			return false;
		return true;
	}

	#endregion


	#region Запрос видео-данных

	/// <summary>
	/// Формирует данные запроса.
	/// </summary>
	/// <returns>Данные запроса.</returns>
	protected override string CreateDescribeRequest()
	{
		string strData;

		//Формируем сообщение запроса	
		strData = string.Format(
			  "DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" +
			  "CSeq: {2}\r\n" +
			  "User-Agent: {3}\r\n" +
			  "Authorization: Basic {4}\r\n" +
			  "Accept: application/sdp\r\n" +
			  "\r\n",
			Host,
			Path,
			SessionState.DefaultTrackCount++,
			ClientInfo.UserAgent,
			BitConverterHelper.ToBase64Ascii(Url + ":" + ControlUrl));

		return strData;
	}

	/// <summary>
	/// Проверяет ответ от RTSP-сервера.
	/// </summary>
	/// <param name="result">Результат, полученный от камеры.</param>
	/// <returns>Булевый флаг, показывающий наличие или отсутствие ошибки.</returns>
	protected override bool ValidateDescribeResponse(string result)
	{
		string reply = TextParser.GetFieldValue(result, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
		if (reply == string.Empty || Convert.ToInt32(reply) != 200)
			return false;
		return true;
	}

	#endregion


	#region Установка параметров подключения до начала трансляции

	/// <summary>
	/// Формирует данные запроса.
	/// </summary>
	/// <returns>Данные запроса.</returns>
	protected override string CreateSetupVideoRequest()
	{
		string strData;

		//Формируем сообщение запроса			
		strData = string.Format(
			  "SETUP rtsp://{0}{1} RTSP/1.0\r\n" +
			  "CSeq: {2}\r\n" +
			  "User-Agent: {3}\r\n" +
			  "Authorization: Basic {4}\r\n" +
			  "Transport: RTP/AVP/TCP;unicast\r\n" +
			  "\r\n",
			Host,
			TextParser.CombineUrl(Path, SessionState.VideoTrackId),
			SessionState.DefaultTrackCount++,
			ClientInfo.UserAgent,
			BitConverterHelper.ToBase64Ascii(Url + ":" + ControlUrl));

		return strData;
	}

	/// <summary>
	/// Проверяет ответ от RTSP-сервера.
	/// </summary>
	/// <param name="result">Результат, полученный от камеры.</param>
	/// <returns>Булевый флаг, показывающий наличие или отсутствие ошибки.</returns>
	protected override bool ValidateSetupVideoResponse(string result)
	{
		string reply = TextParser.GetFieldValue(result, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
		if (reply == string.Empty || Convert.ToInt32(reply) != 200)
			return false;
		return true;
	}

	#endregion


	#region Запрос видео-данных

	/// <summary>
	/// Формирует данные запроса.
	/// </summary>
	/// <returns>Данные запроса.</returns>
	protected override string CreateSetupAudioRequest()
	{
		// The query part after "?" is dropped before the audio track id is appended, for example
		// "/img/media.sav?x=1" becomes "/img/media.sav" plus the track id.
		int index = Path.IndexOf("?");

		string subStr = string.Empty;
		if (index == -1)
		{
			subStr = Path;
		}
		else
		{
			subStr = Path.Substring(0, index);
		}

		//Формируем сообщение запроса
		string strData = string.Format(
			  "SETUP rtsp://{0}{1} RTSP/1.0\r\n" +
			  "CSeq: {2}\r\n" +
			  "Session: {3}\r\n" +
			  "User-Agent: {4}\r\n" +
			  "Authorization: Basic {5}\r\n" +
			  "Transport: RTP/AVP/TCP;unicast\r\n" +
			  "\r\n",
			Host,
			TextParser.CombineUrl(subStr, SessionState.AudioTrackId),
			SessionState.DefaultTrackCount++,
			SessionState.SessionId,
			ClientInfo.UserAgent,
			BitConverterHelper.ToBase64Ascii(Url + ":" + ControlUrl));

		return strData;
	}

	/// <summary>
	/// Проверяет ответ от RTSP-сервера.
	/// </summary>
	/// <param name="result">Результат, полученный от камеры.</param>
	/// <returns>Булевый флаг, показывающий наличие или отсутствие ошибки.</returns>
	protected override bool ValidateSetupAudioResponse(string result)
	{
		string reply = TextParser.GetFieldValue(result, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
		if (reply == string.Empty || Convert.ToInt32(reply) != 200)
			return false;
		return true;
	}

	#endregion		


	#region Запрос видео-данных

	/// <summary>
	/// Формирует данные запроса.
	/// </summary>
	/// <returns>Данные запроса.</returns>
	protected override string CreatePlayRequest()
	{
		string strData;

		//Формируем сообщение запроса
		strData = string.Format(
			  "PLAY rtsp://{0}{1} RTSP/1.0\r\n" +
			  "CSeq: {2}\r\n" +
			  "User-Agent: {3}\r\n" +
			  "Authorization: Basic {4}\r\n" +
			  "Session: {5}\r\n" +
			  "\r\n",
			Host,
			Path,
			SessionState.DefaultTrackCount++,
			ClientInfo.UserAgent,
			BitConverterHelper.ToBase64Ascii(Url + ":" + ControlUrl),
			SessionState.SessionId);

		return strData;
	}

	/// <summary>
	/// Проверяет ответ от RTSP-сервера.
	/// </summary>
	/// <param name="result">Результат, полученный от камеры.</param>
	/// <returns>Булевый флаг, показывающий наличие или отсутствие ошибки.</returns>
	protected override bool ValidatePlayResponse(string result)
	{
		string reply = TextParser.GetFieldValue(result, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
		if (reply == string.Empty || Convert.ToInt32(reply) != 200)
			return false;
		return true;
	}

	#endregion


	#region Завершение приема данных с камеры

	/// <summary>
	/// Формирует данные запроса.
	/// </summary>
	/// <returns>Данные запроса.</returns>
	protected override string CreateTeardownRequest()
	{
		string strData;

		//Формируем сообщение запроса
		strData = string.Format(
			  "TEARDOWN rtsp://{0}{1} RTSP/1.0\r\n" +
			  "CSeq: {2}\r\n" +
			  "User-Agent: {3}\r\n" +
			  "Authorization: Basic {4}\r\n" +
			  "Session: {5}\r\n" +
			  "\r\n",
			Host,
			Path,
			SessionState.DefaultTrackCount++,
			ClientInfo.UserAgent,
			BitConverterHelper.ToBase64Ascii(Url + ":" + ControlUrl),
			SessionState.SessionId);

		return strData;
	}

	/// <summary>
	/// Проверяет ответ от RTSP-сервера.
	/// </summary>
	/// <param name="result">Результат, полученный от камеры.</param>
	/// <returns>Булевый флаг, показывающий наличие или отсутствие ошибки.</returns>
	protected override bool ValidateTeardownResponse(string result)
	{
		string reply = TextParser.GetFieldValue(result, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
		if (reply == string.Empty || Convert.ToInt32(reply) != 200)
			return false;
		return true;
	}

	#endregion
}
