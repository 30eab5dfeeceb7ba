using System;
using System.Net.Sockets;
using MideDor.DevCon.Melradex.Basic.RTP.Core;

/// <summary>
/// Базовый класс управления RTSP сессией.
/// </summary>
public abstract class RtspTunnelClient : RtspConnection {

	///<summary>
	/// Сокет для установления RTSP соединения (GET запрос).
	///</summary>
	protected TcpClient
	GetConnection;

	///<summary>
	/// Сокет для установления RTSP соединения (POST запрос).
	///</summary>
	protected TcpClient
	PostConnection;

	///<summary>
	/// Номер версии протокола. Значение - HTTP/1.
	///</summary>
	protected string
	HttpVersionPrefix = "HTTP/1.";

	///<summary>
	///Инициализация нового экземпляра класса RtspTunnelClient по заданным
	///            параметрам.
	///</summary>
	///<param name="ipAddress">IP - адрес видеорегестратора.</param><param name="rtspServerPath">Путь к потоку на сервере.</param>
	///<param name="rtspStreamType">Тип видеопотока.</param><param name="login">Логин.</param><param name="rtpPort">RTP порт.</param><param name="password">Пароль.</param>
	///<param name="transportTCP">Состояние транспортного протокола. 
	///            true - Передача данных по TCP;
	///            false - Передачу данных по UDP.</param>
	///<param name="loggingProtocol">Состояние режима протоколирования. 
	///            true - Использовать режим протоколирования;
	///            false - Не использовать режим протоколированию.</param>
	public RtspTunnelClient(
	string ipAddress, string rtspServerPath, RtspStreamType rtspStreamType,
	string login, int rtpPort, string password, bool transportTCP,
	bool loggingProtocol)
	: base(ipAddress, rtspServerPath, rtspStreamType, login, 
	rtpPort, password, transportTCP, loggingProtocol) {
	}

	///<summary>
	/// Закрытие RTSP соединения.
	///</summary>
	public override bool Disconnect() {
		// The base session is closed first, then each socket in its own try block, so a failure
		// closing one still lets the other close; any failure makes the result false.
		bool result = base.Disconnect();

		try {
			if (GetConnection != null) {
				// Timeouts are cut to 1 ms before Close on each socket.
				GetConnection.SendTimeout = 1;
				GetConnection.ReceiveTimeout = 1;
				GetConnection.Close();
				// Nulling the field makes a repeat Disconnect a no-op and makes SendRequest and
				// ReadReply report failure instead of using a closed socket.
				GetConnection = null;
			}
		} catch (Exception exception) {
			Logger.LogError(exception, "");
			result = false;
		}

		try {
			if (PostConnection != null) {
				PostConnection.SendTimeout = 1;
				PostConnection.ReceiveTimeout = 1;
				PostConnection.Close();
				PostConnection = null;
			}
		} catch (Exception exception) {
			Logger.LogError(exception, "");
			result = false;
		}

		return result;
	}

	///<summary>
	/// Соединение с удаленным компьютером с использованием
	///            соединения через HTTP туннель.
	///</summary>
	///<returns>
	/// Результат выполнения метода true - Соединение используя HTTP - туннель установлено. 
	///            false - Соединиться не удалось.
	///</returns>
	protected override bool ConnectThroughHttpTunnel() {
		try {
			// The same cookie goes into both the GET and the POST request, which is what pairs the
			// two connections into one tunnel; a new Guid gives each tunnel its own cookie.
			string sessioncookie = Guid.NewGuid().ToString("N");
			GetConnection = SocketFactory.CreateTcpClient(sendTimeout, receiveTimeout);

			// "{1}1" appends "1" to HttpVersionPrefix, giving "HTTP/1.1". When both login and
			// password are empty the {6} header is left out, and string.Format ignores the unused
			// argument.
			string getRequest = string.Format(
			"GET {0} {1}1\r\n" +
			"x-sessioncookie: {2}\r\n" +
			"User-Agent: {3}\r\n" +
			"Host: {4}:{5}\r\n" +
			"Connection: Keep-Alive\r\n" +
			"Cache-Control: no-cache\r\n" +
			(string.IsNullOrEmpty(login) &&
			string.IsNullOrEmpty(password) ?
			"" : "Authorization: Basic {6}\r\n") +
			"\r\n",
			rtspServerPath, HttpVersionPrefix,
			sessioncookie, QueryStringBuilder.UserAgent,
			ipAddress, controlPort,
			Base64Encoder.Encode(
			string.Format("{0}:{1}", login, password)));

			PostConnection = SocketFactory.CreateTcpClient(sendTimeout, receiveTimeout);

			// Host here carries no port, unlike the GET request. Content-Length is a fixed string,
			// trailing space included, not the size of any body sent here.
			string postRequest = string.Format(
			"POST {0} {1}1\r\n" +
			"Content-Type: application/x-rtsp-tunnelled\r\n" +
			"x-sessioncookie: {2}\r\n" +
			"Content-Length: {3}\r\n" +
			"User-Agent: {4}\r\n" +
			"Host: {5}\r\n" +
			"Connection: Keep-Alive\r\n" +
			"Cache-Control: no-cache\r\n" +
			(string.IsNullOrEmpty(login) &&
			string.IsNullOrEmpty(password) ?
			"" : "Authorization: Basic {6}\r\n") +
			"\r\n",
			rtspServerPath, HttpVersionPrefix,
			sessioncookie, "32767 ", QueryStringBuilder.UserAgent,
			ipAddress,
			Base64Encoder.Encode(
			string.Format("{0}:{1}", login, password)));

			// The GET side must be connected and answer 200 before the POST side is opened; the
			// POST socket is created above but connects only after that check.
			GetConnection.Connect(ipAddress, controlPort);
			Logger.LogMessage("Getting started by the GET request." +
			Environment.NewLine + "Request: " + HideCredentials(getRequest));
			if (SendRequest(
			getRequest, RtspCommandType.Init1) == false) {
				Logger.LogMessage("Failure when sending the GET request to the camera.");
				return false;
			}

			string reply = ReadReply(
			replyBufferSize, RtspCommandType.Init1);
			if (reply == null) {
				Logger.LogMessage("Error reading a response to a get request.");
				return false;
			}
			Logger.LogMessage("Accepted the answer to the GET request." +
			Environment.NewLine + "Answer: " + reply);

			// A reply with no status code makes this empty and fails the check; a non-numeric code
			// makes Convert.ToInt32 throw, which the outer catch turns into false.
			string responseCode = ResponseParser.ExtractValue(
			reply, HttpVersionPrefix, new char[] { ' ' }, new char[] { ' ' });

			if (responseCode == string.Empty ||
			Convert.ToInt32(responseCode) != 200)
				return false;

			PostConnection.Connect(ipAddress, controlPort);
			Logger.LogMessage("The post request begins." +
			Environment.NewLine + "Request: " + HideCredentials(postRequest));
			if (SendRequest(
			postRequest, RtspCommandType.Init2) == false) {
				Logger.LogMessage("Failure when sending a POST request to the camera.");
				return false;
			}
			// No reply is read for the POST request; replies are read only from GetConnection.
			return true;
		} catch (Exception exception) {
			Logger.LogError(exception, "");
			return false;
		}
	}

	///<summary>
	/// Скрывает учетные данные в заголовке авторизации запроса.
	///</summary>
	///<param name="request">Исходный запрос.</param>
	///<returns>Запрос со скрытыми учетными данными.</returns>
	private static string HideCredentials(string request) {
		const string authorizationHeader = "Authorization: Basic ";
		// Only the first Authorization header is masked. For example "Authorization: Basic
		// xyz\r\n" becomes "Authorization: Basic ***\r\n"; with no CRLF after it the mask runs to
		// the end of the string.
		int start = request.IndexOf(authorizationHeader, StringComparison.Ordinal);
		if (start == -1)
			return request;
		start += authorizationHeader.Length;
		int end = request.IndexOf("\r\n", start, StringComparison.Ordinal);
		if (end == -1)
			end = request.Length;
		return request.Substring(0, start) + "***" + request.Substring(end);
	}

	///<summary>
	/// Отправка запроса серверу.
	///            Тип команды определяет сокет, через который отправляется запрос.
	///</summary>
	///<param name="request">Передаваемая строка.</param><param name="commandType">Тип команды.</param>
	///<returns>Результат выполнения метода. 
	///            true - Команда успешно отправлена.
	///            false - Во время отправки команды произошла ошибка.</returns>
	protected override bool SendRequest(
	string request, RtspCommandType commandType) {
		try {
			// Only Init1 goes out on the GET socket; every other command type is written to the
			// POST socket.
			if (commandType == RtspCommandType.Init1) {
				if (GetConnection != null &&
				GetConnection.GetStream() != null) {
					return WriteToStream(
					GetConnection.GetStream(),
					request, commandType);
				}
			} else {
				if (PostConnection != null &&
				PostConnection.GetStream() != null) {
					return WriteToStream(
					PostConnection.GetStream(), request, 
					commandType);
				}
			}

			return false;
		} catch (Exception exception) {
			Logger.LogError(
			exception, "Error when sending data to the camera when establishing a connection.");
			return false;
		}
	}

	///<summary>
	/// Чтение ответа на запрос.
	///</summary>
	///<param name="byteCount">Количество байт для чтения.</param><param name="commandType">Тип команды.</param>
	///<returns>Возвращаемая строка.</returns>
	protected override string ReadReply(int byteCount,
	RtspCommandType commandType) {
		try {
			// Replies are always read from the GET socket, whatever the command type.
			if (GetConnection != null &&
			GetConnection.GetStream() != null) {
				return ReadFromStream(
				GetConnection.GetStream(),
				readBuffer, byteCount, commandType);
			}

			return null;
		} catch (Exception exception) {
			Logger.LogError(exception, "Error reading data from the Camera via the RTSP protocol when establishing a connection.");
			return null;
		}
	}

	///<summary>
	/// Формирует Describe запрос.
	///</summary>
	///<returns>Возращение Describe запроса.</returns>
	protected override string BuildDescribeRequest() {
		// The whole RTSP message, not just the credentials, is base64-encoded before it is
		// returned. The post-increment uses the current CSeq and advances it, so every build
		// consumes a number even if the request is never sent.
		string describeRequest = string.Format(
		"DESCRIBE rtsp://{0}{1} RTSP/1.0\r\n" +
		"CSeq: {2}\r\n" +
		"User-Agent: {3}\r\n" +
		"Accept: application/sdp\r\n" +
		(string.IsNullOrEmpty(login) &&
		string.IsNullOrEmpty(password) ?
		"" : "Authorization: Basic {4}\r\n") +
		"\r\n",
		ipAddress,
		rtspServerPath,
		sequenceNumber++,
		QueryStringBuilder.UserAgent,
		Base64Encoder.Encode(
		string.Format("{0}:{1}", login,
		password)));

		return Base64Encoder.Encode(describeRequest);
	}

	///<summary>
	/// Проверяет, что ответ является 200 ОК.
	///</summary>
	///<param name="reply">Полученный ответ.</param>
	///<returns> 
	/// Результат выполнения метода true - Ответ является 200 ОК.
	///            false - Ответ не 200 ОК.
	///</returns>
	protected override bool IsDescribeReplyOk(string reply) {
		// A non-numeric status code makes Convert.ToInt32 throw, and this method does not catch
		// it; a missing code yields an empty string and returns false.
		string responseCode = ResponseParser.ExtractValue(
		reply, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

		if (responseCode == string.Empty ||
		Convert.ToInt32(responseCode) != 200)
			return false;

		return true;
	}

	///<summary>
	/// Формирует Setup запрос к видеорегестратору.
	///</summary>
	///<returns>Возможно преобразованный Setup запрос.</returns>
	protected override string BuildVideoSetupRequest() {
		string setupRequest = string.Format(
		"SETUP {0}/{1} RTSP/1.0\r\n" +
		"CSeq: {2}\r\n" +
		"User-Agent: {3}\r\n" +
		"Blocksize: 65535\r\n" +
		"Transport: RTP/AVP/TCP;unicast\r\n" +
		(string.IsNullOrEmpty(login) &&
		string.IsNullOrEmpty(password) ?
		"" : "Authorization: Basic {4}\r\n") +
		"\r\n", RtspRequest.VideoControlBase,
		RtspRequest.VideoTrack, sequenceNumber++,
		QueryStringBuilder.UserAgent,
		Base64Encoder.Encode(
		string.Format("{0}:{1}", login,
		password)));

		return Base64Encoder.Encode(setupRequest);
	}

	///<summary>
	/// Проверяет, что ответ является 200 ОК.
	///</summary>
	///<param name="reply">Полученный ответ.</param>
	///<returns> 
	/// Результат выполнения метода true - Ответ является 200 ОК.
	///            false - Ответ не 200 ОК.
	///</returns>
	protected override bool IsVideoSetupReplyOk(string reply) {
		string responseCode = ResponseParser.ExtractValue(
		reply, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

		if (responseCode == string.Empty ||
		Convert.ToInt32(responseCode) != 200)
			return false;

		return true;
	}

	///<summary>
	/// Формирует Setup запрос к видеорегестратору.
	///</summary>
	///<returns>Возможно преобразованный Setup запрос.</returns>
	protected override string BuildAudioSetupRequest() {
		// The query string is stripped before the track is appended; for example "/live?ch=1"
		// becomes "/live", then "/live/" plus the audio track.
		int i = rtspServerPath.IndexOf("?");
		string sourceHttpRtpLocation = string.Empty;

		if (i == -1)
			sourceHttpRtpLocation = rtspServerPath;
		else
			sourceHttpRtpLocation = rtspServerPath.Substring(0, i);

		string setupRequest = string.Format(
		"SETUP rtsp://{0}{1}/{2} RTSP/1.0\r\n" +
		"CSeq: {3}\r\n" +
		"User-Agent: {4}\r\n" +
		"Blocksize: 65535\r\n" +
		"Transport: RTP/AVP/TCP;unicast\r\n" +
		"Session: {5}\r\n" +
		(string.IsNullOrEmpty(login) &&
		string.IsNullOrEmpty(password) ?
		"" : "Authorization: Basic {6}\r\n") +
		"\r\n", ipAddress, sourceHttpRtpLocation,
		RtspRequest.AudioTrack, sequenceNumber++,
		QueryStringBuilder.UserAgent, RtspRequest.SessionId,
		Base64Encoder.Encode(
		string.Format("{0}:{1}", login,
		password)));
		return Base64Encoder.Encode(setupRequest);
	}

	///<summary>
	/// Проверяет, что ответ является 200 ОК.
	///</summary>
	///<param name="reply">Полученный ответ.</param>
	///<returns> 
	/// Результат выполнения метода true - Ответ является 200 ОК.
	///            false - Ответ не 200 ОК.
	///</returns>
	protected override bool IsAudioSetupReplyOk(string reply) {
		string responseCode = ResponseParser.ExtractValue(
		reply, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

		if (responseCode == string.Empty ||
		Convert.ToInt32(responseCode) != 200)
			return false;

		return true;
	}

	///<summary>
	/// Формирует Play запрос к видеорегестратору.
	///</summary>
	///<returns>Возможно преобразованный Play запрос.</returns>
	protected override string BuildPlayRequest() {
		// The PLAY URL keeps rtspServerPath with its query string, unlike the audio SETUP.
		string playRequest = string.Format(
		"PLAY rtsp://{0}{1} RTSP/1.0\r\n" +
		"CSeq: {2}\r\n" +
		"User-Agent: {3}\r\n" +
		"Session: {4}\r\n" +
		(string.IsNullOrEmpty(login) &&
		string.IsNullOrEmpty(password) ?
		"" : "Authorization: Basic {5}\r\n") +
		"\r\n", ipAddress,
		rtspServerPath,
		sequenceNumber++, QueryStringBuilder.UserAgent, RtspRequest.SessionId,
		Base64Encoder.Encode(
		string.Format("{0}:{1}", login,
		password)));
		return Base64Encoder.Encode(playRequest);
	}

	///<summary>
	/// Проверяет, что ответ является 200 ОК.
	///</summary>
	///<param name="reply">Полученный ответ.</param>
	///<returns> 
	/// Результат выполнения метода true - Ответ является 200 ОК.
	///            false - Ответ не 200 ОК.
	///</returns>
	protected override bool IsPlayReplyOk(string reply) {
		string responseCode = ResponseParser.ExtractValue(
		reply, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

		if (responseCode == string.Empty ||
		Convert.ToInt32(responseCode) != 200)
			return false;

		return true;
	}

	///<summary>
	/// Формирует TearDown запрос к видеорегестратору.
	///</summary>
	///<returns>Возможно преобразованный TearDown запрос.</returns>
	protected override string BuildTeardownRequest() {
		// Unlike the other builders, the Authorization header is always included here, even when
		// login and password are both empty.
		string teardownRequest = string.Format(
		"TEARDOWN rtsp://{0}{1} RTSP/1.0\r\n" +
		"CSeq: {2}\r\n" +
		"User-Agent: {3}\r\n" +
		"Session: {4}\r\n" +
		"Authorization: Basic {5}\r\n\r\n",
		ipAddress, rtspServerPath,
		sequenceNumber++, QueryStringBuilder.UserAgent, RtspRequest.SessionId,
		Base64Encoder.Encode(
		string.Format("{0}:{1}", login,
		password)));

		return Base64Encoder.Encode(teardownRequest);
	}

	///<summary>
	/// Проверяет, что ответ является 200 ОК.
	///</summary>
	///<param name="reply">Полученный ответ.</param>
	///<returns> 
	/// Результат выполнения метода true - Ответ является 200 ОК.
	///            false - Ответ не 200 ОК.
	///</returns>
	protected override bool IsTeardownReplyOk(string reply) {
		string responseCode = ResponseParser.ExtractValue(
		reply, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

		if (responseCode == string.Empty ||
		Convert.ToInt32(responseCode) != 200)
			return false;

		return true;
	}
}
