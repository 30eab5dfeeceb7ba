using System;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Authentication;
using System.Net;
using MideDor.DevCon.Compro.Basic.RTP.Core;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Класс описывает элемент системы "RTSP - Видеопоток", обеспечивающий получение видеопотока с Ip-камер.
/// Данные грабятся с помощью протокола RTSP и транспортного протокола TCP.
/// </summary>
public abstract class TcpRtspClient2 : RtspClientBase2
{
	// Клиентский сокет.
	protected TcpClient Connection2;
	
	#region Конструктор и необходимые методы.
	
	/// <summary>
	/// Конструктор класса.
	/// </summary>
	/// <param name="address">IP-адрес или домен камеры.</param>
	/// <param name="rtspPort">Номер RTSP-порта камеры.</param>
	/// <param name="streamType">Тип видеопотока.</param>
	/// <param name="host">Локальный IP-адрес или домен камеры.</param>
	/// <param name="port">Локальный номер RTSP-порта камеры.</param>
	/// <param name="Path2">Суффикс адреса вещаемого видеопотока.</param>
	/// <param name="useParameterSets">Флаг, отвечающий за использование SPS и PPS APS-ов.</param>
	/// <param name="sendParameterSets">Флаг, отвечающий за передачу данных с использованием SPS и PPS APS-ов.</param>
	public TcpRtspClient2(string address, string rtspPort, RtspStreamType streamType, string host, int port, string Path2, bool useParameterSets, bool sendParameterSets) :
		base(address, rtspPort, streamType, host, port, Path2, useParameterSets, sendParameterSets) {
	}
	
	public override bool StopSession()
	{
		// The base session is stopped before the socket is closed, so a TEARDOWN the base sends
		// still has an open connection.
		bool result = base.StopSession();
		
		try
		{
			if (Connection2 != null) {
				// The 1 ms timeouts keep any send or receive still made on this client from
				// blocking while the socket is being closed.
				Connection2.SendTimeout = 1;
				Connection2.ReceiveTimeout = 1;
				Connection2.Close();
				// Setting the field to null makes SendRequest return false and ReadResponse return
				// null until IsConnected opens a new client.
				Connection2 = null;
			}
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "");
			
			// A failure while closing returns false even if the base stop succeeded; Connection2
			// may then still hold the old client.
			return false;
		}
		
		return result;
	}
	
	#endregion
	
	#region Управляющие функции. Посылка и получение сообщений по протоколу rtsp.
	
	/// <summary>
	/// Функция устанавливает неообходимые соединения с камерой.
	/// </summary>
	/// <returns>true - в случае удачного установления соединения. Иначе false.</returns>
	protected override bool IsConnected()
	{
		try
		{
			// На всякий случай закрываем.
			if(Connection2 != null) {
				// Any earlier client is closed first so a reconnect never leaves two sockets open
				// on this instance.
				Connection2.Close();
				Connection2 = null;
			}
			
			// Создаем и подключаемся.
			Connection2 = SocketFactory.CreateClient(RequiresAuthentication, KeepAliveEnabled);
			// Connect blocks until the TCP connection is made or fails; any failure goes to the
			// catch block below.
			Connection2.Connect(Host, Port);
			return true;
		}
		catch (Exception ex)
		{
			// Закрываем, если что.
			if (Connection2 != null) {
				// After a failed connect the field is always null, which later sends and reads
				// treat as no connection.
				Connection2.Close();
				Connection2 = null;
			}

			// Connection failures are logged through Logger.Log with the full exception text, not
			// through LogError2.
			Logger.Log(String.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));

			return false;
		}
	}

	/// <summary>
	/// Высылает данные камере по протоколу RTSP в виде стандартного сообщения RTSP.
	/// </summary>
	/// <param name="message">Сообщение, отправляемое камере.</param>
	/// <param name="commandType">Тип RTSP-команды, отправляемой камере.</param>
	/// <returns>true - в случае удачного выполнения. Иначе - false.</returns>
	protected override bool SendRequest(string message, RtspCommandType commandType)
	{
		try
		{
			// GetStream throws InvalidOperationException when the client is not connected; that
			// case ends in the catch block and returns false.
			if (Connection2 != null && Connection2.GetStream() != null) {
				return SendCommand(Connection2.GetStream(), message, commandType);
			} else {
				return false;
			}
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP при установлении соединения.");
			
			return false;
		}
	}

	/// <summary>
	/// Считывает данные с камеры по протоколу RTSP в виде стандартного сообщения RTSP.
	/// </summary>
	/// <param name="bufferLength">Длина буфера.</param>
	/// <param name="commandType">Тип RTSP-команды, отправляемой камере.</param>
	/// <returns>Считанное сообщение в случае удачного выполнения. Иначе - null.</returns>
	protected override string ReadResponse(int bufferLength, RtspCommandType commandType)
	{
		try
		{
			if (Connection2 != null && Connection2.GetStream() != null) {
				// The reply is read up to HeaderTerminator with at most bufferLength bytes; null
				// is returned both when there is no connection and when reading throws.
				return ReadCommandResponse(Connection2.GetStream(), HeaderTerminator, bufferLength, commandType);
			} else {
				return null;
			}
		}
		catch (Exception ex) {
			Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
			
			return null;
		}
	}
	#endregion
	
	#region Реализованные абстрактные функции, связанные с установлением RTSP-сессии.
	
	/// <summary>
	/// Функция возвращает строку, высылаемую камере для выполнения команды RTSP Options.
	/// </summary>
	protected override string BuildOptionsRequest()
	{
		// Сообщение RTSP Options. Аутентификация Basic добавляется, только если камера её запросила.
		string message;

		// OPTIONS targets "*" rather than the stream URL, and sends the Session header even when
		// SessionId is still empty on a first request.
		if (AuthType == AuthenticationType.Basic) {
			// CSeq is post-incremented: the message gets the current value and the counter moves
			// on, so every built message uses up one sequence number even if it is never sent.
			message =
				String.Format
				(
					"OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\nAuthorization: Basic {3}\r\n\r\n",
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					ConnectionState.SessionId,
					BitConverterHelper.ToBase64Ascii(String.Format("{0}:{1}", Username, Password))
				);
		} else {
			message =
				String.Format
				(
					"OPTIONS * RTSP/1.0\r\nCSeq: {0}\r\nUser-Agent: {1}\r\nSession: {2}\r\n\r\n",
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					ConnectionState.SessionId
				);
		}
		
		// Возвращаем это сообщение.
		return message;
	}

	/// <summary>
	/// Проверяет сообщение на соответствие RTSP-коду - 200 - OK.
	/// Если сообщение содержит этот код, значит, аутентификация прошла успешно и
	/// можно посылать следующие сообщения камерам.
	/// </summary>
	/// <param name="response">Полученное сообщение для анализа.</param>
	/// <returns>true - в случае наличия в сообщении RTSP-кода 200 - OK. Иначе false.</returns>
	protected override bool ParseOptionsResponse(string response)
	{
		// Находим код ответа под овтетное сообщение от камеры на RTSP-команду Options.
		string code = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
		
		// Проверяем код.
		if (code == String.Empty || Convert.ToInt32(code) != 200) {
			// An empty code means no "RTSP/1.0" status line was found; it returns false without
			// calling Convert.ToInt32.
			return false;
		} else {
			return true;
		}
	}

	/// <summary>
	/// Возвращает сообщение RTSP Describe и сохраняет строку авторизации в ConnectionState.AuthorizationHeader.
	/// </summary>
	protected override string BuildDescribeRequest()
	{
		string message = "";

		if (AuthType == AuthenticationType.NoN) {
			message =
				String.Format
				(
					"DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAccept: application/sdp\r\n\r\n",
					Host,
					UrlSuffix,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent
				);
		} else if (AuthType == AuthenticationType.Basic) {
			// Тогда метод аутентификации Basic.
			string authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(Username, Password);
			// Only DESCRIBE keeps its header in ConnectionState.AuthorizationHeader; the SETUP, PLAY and
			// TEARDOWN builders compute a fresh header each time and do not update this field.
			ConnectionState.AuthorizationHeader = authorization;

			message =
				String.Format
				(
					"DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n",
					Host,
					UrlSuffix,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					ConnectionState.AuthorizationHeader
				);
		} else if (AuthType == AuthenticationType.DigestWithoutQop) {
			// Тогда метод аутентификации Digest.
			string authorization = "Digest " + AuthenticationHelper.BuildDigestAuthorization(Username, Password, ConnectionState.Authorization.Realm, ConnectionState.Authorization.Nonce, "DESCRIBE", ConnectionState.Authorization.Method, "");
			// The Digest response covers the method name "DESCRIBE"; each builder passes its own
			// method name, so a header cannot be reused across request types.
			ConnectionState.AuthorizationHeader = authorization;

			message =
				String.Format
				(
					"DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n",
					Host,
					UrlSuffix,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					ConnectionState.AuthorizationHeader
				);
		} else if (AuthType == AuthenticationType.DigestWithQop) {
			// Метод аутентификации Digest (qop) не поддерживается.
			string authorization = "";
			// With the qop variant an empty Authorization header is still sent, so the line reads
			// "Authorization: " with no value.
			ConnectionState.AuthorizationHeader = authorization;

			message =
				String.Format
				(
					"DESCRIBE rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nAccept: application/sdp\r\n\r\n",
					Host,
					UrlSuffix,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					ConnectionState.AuthorizationHeader
				);
		}
		
		// Возвращаем это сообщение.
		return message;		
	}
	
	/// <summary>
	/// Реализовывает функциональность обработки состояния процесса аутентификации посылаемых сообщений.
	/// </summary>
	/// <param name="response">Сообщение для анализа.</param>
	/// <returns>true - в случае отсутсвия ошибки, допускающей продолжение выполнения программника. false - в обратном случае.</returns>
	protected override bool ParseDescribeResponse(string response)
	{
		// Находим код ответа.
		string code = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

		// Проверяем код.
		if (code != "" && Convert.ToInt32(code) == 401) {
			// Изменяем в зависимости от ответа способ аутентификации.
			if(response.Contains("Digest") && !response.Contains("qop")) {
				// Digest is tested before Basic because a 401 can offer several schemes at once,
				// and the checks are plain substring matches over the whole reply, headers
				// included.
				AuthType = AuthenticationType.DigestWithoutQop;
				// Устанавливаем необходимые параметры для реализации Digest аутентификация без Quality of Protection.
				ConnectionState.Authorization = new DigestChallenge3(response, String.Format("rtsp://{0}{1}", Host, UrlSuffix));
			} else if(response.Contains("Digest") && response.Contains("qop")) {
				AuthType = AuthenticationType.DigestWithQop;
				// The qop variant is recorded before the exception so AuthType already reads
				// DigestWithQop for whoever catches it; the exception leaves this method instead
				// of returning false.
				throw new Exception("На камере используется Digest-аутентификация с полем qop.");
			} else if (response.Contains("Basic")) {
				AuthType = AuthenticationType.Basic;
			}
			
			// A 401 always returns false even after AuthType changes, so the caller sees DESCRIBE
			// as failed and can send it again with the newly chosen scheme.
			return false;
		} else {
			// A non-numeric code makes Convert.ToInt32 throw a FormatException here; only an empty
			// code is turned into false.
			if (code == String.Empty || Convert.ToInt32(code) != 200) {
				return false;
			} else {
				return true;
			}
		}
	}

	/// <summary>
	/// Возвращает сообщение RTSP Setup, инициализирующее видео-трак.
	/// </summary>
	/// <returns>Строку посылаемого сообщения.</returns>
	protected override string BuildVideoSetupRequest()
	{
		string message = "";

		if (AuthType == AuthenticationType.NoN) {
			// Only the unauthenticated video SETUP asks for interleaved channels 0-1; the
			// authenticated variants send "RTP/AVP/TCP;unicast" and leave channel numbers to the
			// camera.
			message =
				String.Format
				(
					"SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n",
					ConnectionState.ContentBase,
					(ConnectionState.ContentBase.Substring(ConnectionState.ContentBase.Length - 1) == "/") ? ConnectionState.VideoTrackUrl : "/" + ConnectionState.VideoTrackUrl,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent
				);
		} else if (AuthType == AuthenticationType.Basic) {
			// Тогда метод аутентификации Basic.
			string authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(Username, Password);

			// Video SETUP carries no Session header, while audio SETUP, PLAY and TEARDOWN all send
			// ConnectionState.SessionId, so those requests rely on it being set by then.
			message =
				String.Format
				(
					"SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
					ConnectionState.ContentBase,
					(ConnectionState.ContentBase.Substring(ConnectionState.ContentBase.Length - 1) == "/") ? ConnectionState.VideoTrackUrl : "/" + ConnectionState.VideoTrackUrl,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					authorization
				);
		} else if (AuthType == AuthenticationType.DigestWithoutQop) {
			// Тогда метод аутентификации Digest.
			string authorization = "Digest " + AuthenticationHelper.BuildDigestAuthorization(Username, Password, ConnectionState.Authorization.Realm, ConnectionState.Authorization.Nonce, "SETUP", ConnectionState.Authorization.Method, "");

			message =
				String.Format
				(
					"SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
					ConnectionState.ContentBase,
					(ConnectionState.ContentBase.Substring(ConnectionState.ContentBase.Length - 1) == "/") ? ConnectionState.VideoTrackUrl : "/" + ConnectionState.VideoTrackUrl,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					authorization
				);
		} else if (AuthType == AuthenticationType.DigestWithQop) {
			// Метод аутентификации Digest (qop) не поддерживается.
			string authorization = "";

			message =
				String.Format
				(
					"SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
					ConnectionState.ContentBase,
					(ConnectionState.ContentBase.Substring(ConnectionState.ContentBase.Length - 1) == "/") ? ConnectionState.VideoTrackUrl : "/" + ConnectionState.VideoTrackUrl,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					authorization
				);
		}
		
		// Возвращаем это сообщение.
		return message;
	}

	/// <summary>
	/// Функция проверяет ответ камеры для определения, что нет ошибок.
	/// Ответ 200 - ОК.
	/// </summary>
	/// <param name="response">Ответное сообщение камеры.</param>
	/// <returns>true - в случае ответа об отсутствии ошибок со стороны камеры. Иначе - false.</returns>
	protected override bool ParseVideoSetupResponse(string response)
	{
		// Находим код ответа под овтетное сообщение от камеры на RTSP-команду Setup.
		string code = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

		// Проверяем код.
		if (code == String.Empty || Convert.ToInt32(code) != 200) {
			// Only code 200 counts as success; other 2xx codes and redirects return false.
			return false;
		} else {
			return true;
		}
	}

	/// <summary>
	/// Возвращает сообщение Setup, инициализирующее аудио-трак устройства.
	/// </summary>
	/// <returns>Возвращает строку сообщения.</returns>
	protected override string BuildAudioSetupRequest()
	{
		string message = "";

		if (AuthType == AuthenticationType.NoN) {
			// Audio SETUP sends the Session header so the audio track joins the session opened by
			// the video SETUP.
			message =
				String.Format
				(
					"SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
					ConnectionState.ContentBase,
					(ConnectionState.ContentBase.Substring(ConnectionState.ContentBase.Length - 1) == "/") ? ConnectionState.AudioTrackUrl : "/" + ConnectionState.AudioTrackUrl,
					ConnectionState.SequenceNumber++,
					ConnectionState.SessionId,
					ClientInfo.UserAgent
				);
		} else if (AuthType == AuthenticationType.Basic) {
			// Тогда метод аутентификации Basic.
			string authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(Username, Password);

			message =
				String.Format
				(
					"SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nAuthorization: {5}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
					ConnectionState.ContentBase,
					(ConnectionState.ContentBase.Substring(ConnectionState.ContentBase.Length - 1) == "/") ? ConnectionState.AudioTrackUrl : "/" + ConnectionState.AudioTrackUrl,
					ConnectionState.SequenceNumber++,
					ConnectionState.SessionId,
					ClientInfo.UserAgent,
					authorization
				);		
		} else if (AuthType == AuthenticationType.DigestWithoutQop) {
			// Тогда метод аутентификации Digest.
			string authorization = "Digest " + AuthenticationHelper.BuildDigestAuthorization(Username, Password, ConnectionState.Authorization.Realm, ConnectionState.Authorization.Nonce, "SETUP", ConnectionState.Authorization.Method, "");

			message =
				String.Format
				(
					"SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nAuthorization: {5}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
					ConnectionState.ContentBase,
					(ConnectionState.ContentBase.Substring(ConnectionState.ContentBase.Length - 1) == "/") ? ConnectionState.AudioTrackUrl : "/" + ConnectionState.AudioTrackUrl,
					ConnectionState.SequenceNumber++,
					ConnectionState.SessionId,
					ClientInfo.UserAgent,
					authorization
				);	
		} else if (AuthType == AuthenticationType.DigestWithQop) {
			// Метод аутентификации Digest (qop) не поддерживается.
			string authorization = "";

			message =
				String.Format
				(
					"SETUP {0}{1} RTSP/1.0\r\nCSeq: {2}\r\nSession: {3}\r\nUser-Agent: {4}\r\nAuthorization: {5}\r\nTransport: RTP/AVP/TCP;unicast\r\n\r\n",
					ConnectionState.ContentBase,
					(ConnectionState.ContentBase.Substring(ConnectionState.ContentBase.Length - 1) == "/") ? ConnectionState.AudioTrackUrl : "/" + ConnectionState.AudioTrackUrl,
					ConnectionState.SequenceNumber++,
					ConnectionState.SessionId,
					ClientInfo.UserAgent,
					authorization
				);		
		}
		
		// Возвращаем это сообщение.
		return message;
	}

	/// <summary>
	/// Функция проверяет ответ камеры для определения, что нет ошибок.
	/// Ответ 200 - ОК.
	/// </summary>
	/// <param name="response">Ответное сообщение камеры.</param>
	/// <returns>true - в случае ответа об отсутствии ошибок со стороны камеры. Иначе - false.</returns>
	protected override bool ParseAudioSetupResponse(string response)
	{
		// Находим код ответа под овтетное сообщение от камеры на RTSP-команду Setup.
		string code = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

		// Проверяем код.
		if (code == String.Empty || Convert.ToInt32(code) != 200) {
			return false;
		} else {
			return true;
		}
	}

	/// <summary>
	/// Возвращает сообщение PLAY начала потоков (видео/аудио), указанных в предыдущих сообщениях.
	/// </summary>
	/// <returns>Строку посылаемого сообщения.</returns>
	protected override string BuildPlayRequest()
	{
		string message = "";

		if (AuthType == AuthenticationType.NoN) {
			// Сообщение PLAY... - начинает проигрывание.
			message =
				String.Format
				(
					"PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\nRange: npt=0.000-\r\n\r\n",
					ConnectionState.ContentBase,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					ConnectionState.SessionId
				);				
		} else if (AuthType == AuthenticationType.Basic) {
			// Тогда метод аутентификации Basic.
			string authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(Username, Password);
			
			// Сообщение PLAY... - начинает проигрывание.
			message =
				String.Format
				(
					"PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
					ConnectionState.ContentBase,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					authorization,
					ConnectionState.SessionId
				);				
		} else if (AuthType == AuthenticationType.DigestWithoutQop) {
			// Тогда метод аутентификации Digest.
			string authorization = "Digest " + AuthenticationHelper.BuildDigestAuthorization(Username, Password, ConnectionState.Authorization.Realm, ConnectionState.Authorization.Nonce, "PLAY", ConnectionState.Authorization.Method, "");

			// Сообщение PLAY... - начинает проигрывание.
			message =
				String.Format
				(
					"PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
					ConnectionState.ContentBase,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					authorization,
					ConnectionState.SessionId
				);				
		} else if (AuthType == AuthenticationType.DigestWithQop) {
			// Метод аутентификации Digest (qop) не поддерживается.
			string authorization = "";
			
			// Сообщение PLAY... - начинает проигрывание.
			message =
				String.Format
				(
					"PLAY {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
					ConnectionState.ContentBase,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					authorization,
					ConnectionState.SessionId
				);				
		}
		
		// Возвращаем это сообщение.
		return message;
	}

	/// <summary>
	/// Функция проверяет ответ камеры для определения, что нет ошибок.
	/// Ответ 200 - ОК.
	/// </summary>
	/// <param name="response">Ответное сообщение камеры.</param>
	/// <returns>true - в случае ответа об отсутствии ошибок со стороны камеры. Иначе - false.</returns>
	protected override bool ParsePlayResponse(string response)
	{
		// Находим код ответа под овтетное сообщение от камеры на RTSP-команду Play.
		string code = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

		// Проверяем код.
		if (code == String.Empty || Convert.ToInt32(code) != 200) {
			return false;
		} else {
			return true;
		}
	}
	
	/// <summary>
	/// Возвращает строку управления TEARDOWN.
	/// </summary>
	protected override string BuildTeardownRequest()
	{
		// Сообщение TEARDOWN... - записываем в данный момент, ибо
		// после завершения работы сессии, sessionId - будет неактуальный и пустой.
		// Список RTSP-команд общий для TCP и UDP соединений.
		string message = "";

		if (AuthType == AuthenticationType.NoN) {
			message =
				String.Format
				(
					"TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nSession: {3}\r\n\r\n",
					ConnectionState.ContentBase,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					ConnectionState.SessionId
				);
		} else if (AuthType == AuthenticationType.Basic) {
			// Тогда метод аутентификации Basic.
			string authorization = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(Username, Password);

			message =
				String.Format
				(
					"TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
					ConnectionState.ContentBase,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					authorization,
					ConnectionState.SessionId
				);
		} else if (AuthType == AuthenticationType.DigestWithoutQop) {
			// Тогда метод аутентификации Digest.
			string authorization = "Digest " + AuthenticationHelper.BuildDigestAuthorization(Username, Password, ConnectionState.Authorization.Realm, ConnectionState.Authorization.Nonce, "TEARDOWN", ConnectionState.Authorization.Method, "");

			message =
				String.Format
				(
					"TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
					ConnectionState.ContentBase,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					authorization,
					ConnectionState.SessionId
				);
		} else if (AuthType == AuthenticationType.DigestWithQop) {
			// Метод аутентификации Digest (qop) не поддерживается.
			string authorization = "";

			message =
				String.Format
				(
					"TEARDOWN {0} RTSP/1.0\r\nCSeq: {1}\r\nUser-Agent: {2}\r\nAuthorization: {3}\r\nSession: {4}\r\n\r\n",
					ConnectionState.ContentBase,
					ConnectionState.SequenceNumber++,
					ClientInfo.UserAgent,
					authorization,
					ConnectionState.SessionId
				);

		}

		// Возвращаем это сообщение.
		return message;
	}
	
	/// <summary>
	/// Функция проверяет ответ камеры для определения, что нет ошибок.
	/// Ответ 200 - ОК.
	/// </summary>
	/// <param name="response">Ответное сообщение камеры.</param>
	/// <returns>true - в случае ответа об отсутствии ошибок со стороны камеры. Иначе - false.</returns>
	protected override bool ParseTeardownResponse(string response)
	{
		// Находим код ответа под овтетное сообщение от камеры на RTSP-команду Teardown.
		string code = TextParser.GetFieldValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });
		
		// Проверяем код.
		if (code == String.Empty || Convert.ToInt32(code) != 200) {
			return false;
		} else {
			return true;
		}
	}

	#endregion
}
