using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;
using System.Timers;
using System.Threading;
using System.Text.RegularExpressions;
using System.IO;
using Basic.IO;
using Basic.IO.MultiTasking;
using Basic.Network.Http;
using Basic.IO.MultiTasking.Timers;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Protocols.RtspRtp.Sdp;
using Gardalor.Config;
using Basic.Exceptions;
using Basic.Network.Messaging;
using Basic.Conversion;
using Basic.Data;

public abstract class RtspClientBase
{
	/// <summary>
	/// Параметры подключения к RTSP серверу
	/// </summary>
	protected RtspStreamOptions Settings;

	/// <summary>
	/// IP-адрес хоста
	/// </summary>
	protected string Host;

	/// <summary>
	/// Порт хоста
	/// </summary>
	protected int Port;

	/// <summary>
	/// Url устройства
	/// </summary>
	protected string Path;

	/// <summary>
	/// Признак использования кодека с малой пропускной способностью
	/// </summary>
	protected bool IsNarrowBandwidth;

	/// <summary>
	/// Признак включения IPv6
	/// </summary>
	protected bool IsIpv6Enabled;

	/// <summary>
	/// Логин для доступа
	/// </summary>
	protected string Login;

	/// <summary>
	/// Пароль для доступа
	/// </summary>
	protected string Password;

	/// <summary>
	/// Метод авторизации
	/// </summary>
	protected AuthenticationType AuthType = AuthenticationType.NoAuth;

	/// <summary>
	/// Информация для подключения к видеопотоку. Requst url для видевопотока, request url для аудио потока и другие параметры.
	/// </summary>
	protected ChannelSetupContext StreamDescriptor;

	#region Абстрактные члены

	/// <summary>
	/// Название типа подключения для логов
	/// </summary>
	protected abstract string StreamTypeName { get; }

	/// <summary>
	/// Поток видеоданных
	/// </summary>
	public abstract System.IO.Stream VideoStream { get; }

	/// <summary>
	/// Поток аудиоданных
	/// </summary>
	public abstract System.IO.Stream AudioStream { get; }

	/// <summary>
	/// Поток метаданных
	/// </summary>
	public abstract System.IO.Stream MetadataStream { get; }

	/// <summary>
	/// Адрес для запросов OPTIONS и DESCRIBE
	/// </summary>
	protected abstract string Target { get; }

	/// <summary>
	/// Посылает команду камере
	/// </summary>
	protected abstract bool SendCommand(string request, RtspCommandType commandType);

	/// <summary>
	/// Принимает ответ камеры
	/// </summary>
	protected abstract string ReceiveResponse(int bufferSize, RtspCommandType commandType);

	/// <summary>
	/// Устанавливает соединение с камерой
	/// </summary>
	protected abstract bool EnsureConnected();

	/// <summary>
	/// Анализирует ответ на DESCRIBE
	/// </summary>
	protected abstract bool ValidateDescribeResponse(string response);

	/// <summary>
	/// Анализирует ответ на SETUP AUDIO
	/// </summary>
	protected abstract bool ValidateSetupAudioResponse(string response);

	/// <summary>
	/// Анализирует ответ на SETUP METADATA
	/// </summary>
	protected abstract bool ValidateMetadataResponse(string response);

	/// <summary>
	/// Анализирует ответ на PLAY
	/// </summary>
	protected abstract bool ValidatePlayResponse(string response);

	/// <summary>
	/// Анализирует ответ на TEARDOWN
	/// </summary>
	protected abstract bool ValidateTeardownResponse(string response);

	#endregion

	/// <summary>
	/// Размер буффера для приема сообщений
	/// </summary>
	protected int Timeout = 1000;
	/// <summary>
	/// Признак конца заголовков RTSP сообщения
	/// </summary>
	protected byte[] HeaderTerminator = new byte[]
		{
			(byte)Convert.ToChar("\r"),
			(byte)Convert.ToChar("\n"),
			(byte)Convert.ToChar("\r"),
			(byte)Convert.ToChar("\n")
		};

	/// <summary>
	///  Конструктор
	/// </summary>
	protected RtspClientBase( RtspStreamOptions options)
	{
		if (options == null)
		{
			throw new ConnectionException("Параметры подключения RTSP отсутствуют");
		}

		ApplySettings(options);
	}

	#region Свойства

	/// <summary>
	/// Информация для подключения к видеопотоку. Requst url для видевопотока, request url для аудио потока и другие параметры.
	/// </summary>
	public ChannelSetupContext StreamInfo
	{
		get
		{
			return StreamDescriptor;
		}
	}

	/// <summary>
	/// Метод аутентификации
	/// </summary>
	public AuthenticationType AuthenticationMode
	{
		get
		{
			return AuthType;
		}
	}

	/// <summary>
	/// Тип потока классической RTSP камеры.
	/// </summary>
	/// <remarks>
	/// VideoOnly - Доступен только видеопоток
	/// AudioOnly - Доступен только аудиопоток
	/// VideoAndAudio - видеопоток и аудиопоток идут независимо
	/// VideoAndMetadata - Доступен видеопоток и метаданные к видеопотоку
	/// VideoAndAudioAndMetadata - Доступен видеопоток, аудиопоток и метаданные к видеопотоку
	/// MetadataOnly - Доступны только метаданные
	/// AudioOutput - аудиовыход
	/// </remarks>
	public NetworkStreamType StreamType
	{
		get
		{
			return StreamDescriptor.StreamType;
		}
		set
		{
			StreamDescriptor.StreamType = value;
		}
	}

	#endregion

	#region Статические методы

	/// <summary>
	/// Отправляет данные по RTSP
	/// </summary>
	/// <param name="stream"> TCP поток для обмена с камерой</param>
	/// <param name="request"> Сообщение для камеры. Например, SETUP запрос камере для настройки RTSP соединения</param>
	/// <param name="commandType">Тип отправляемой команды</param>
	/// <returns> Результат отправки данных камере. True, если данные отправлены не ошибки</returns>
	public static bool WriteRequest(NetworkStream stream, string request, RtspCommandType commandType)
	{
		try
		{
			// An empty or missing request is reported as a failed send without touching the
			// stream.
			if (stream == null || string.IsNullOrEmpty(request))
			{
				return false;
			}

			byte[] data = Encoding.UTF8.GetBytes(request);
			stream.Write(data, 0, data.Length); /* блокирующая операция */

			return true;
		}
		catch (Exception ex)
		{
			// The request is masked before logging so the Authorization header value never reaches
			// the log.
			Logger.WriteExceptionInfo(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + HideCredentials(request));
			return false;
		}
	}

	/// <summary>
	/// Скрывает учетные данные в тексте сообщения перед записью в лог
	/// </summary>
	/// <param name="message">Текст RTSP сообщения</param>
	/// <returns>Текст сообщения без значения заголовка авторизации</returns>
	private static string HideCredentials(string message)
	{
		if (string.IsNullOrEmpty(message))
		{
			return message;
		}

		// Replaces everything after "Authorization:" up to the end of that line, covering both
		// Basic and Digest values.
		return Regex.Replace(message, "Authorization:[^\r\n]*", "Authorization: ***");
	}

	/// <summary>
	/// Принимает данные по RTSP
	/// </summary>
	/// <param name="stream">TCP поток для обмена с камерой</param>
	/// <param name="terminator">Признак конца заголовков сообщения</param>
	/// <param name="bufferSize">Размер буффера для приема сообщения</param>
	/// <param name="commandType">Тип принимаемой команды</param>
	/// <param name="isServerPlay">Это встроенная команда PLAY с сервера</param>
	/// <returns>Возвращает собщение, полученное в результате выполнения RTSP-команды. Например, ответ на SETUP команду</returns>
	public static string ReadResponse(NetworkStream stream, byte[] terminator, int bufferSize, RtspCommandType commandType, bool isServerPlay = false)
	{
		try
		{
			if (stream == null)
			{
				return null;
			}

			int length;

			byte[] buffer;

			// A TEARDOWN response is read with a single Read of up to 100 bytes and is not parsed
			// for headers. Anything longer is cut off, which is enough to see the status line.
			if (commandType == RtspCommandType.Teardown)
			{
				buffer = new byte[100];

                length = stream.Read( buffer /* буфер для сохранения принятого сообщения */, 0 /* откуда */, 100); /* блокирующая операция */
			}
			else
			{
				int chunkSize = 1024 * 5;

				// A PLAY response is read one byte at a time unless isServerPlay is set. This
				// keeps the read from going past the end of the response, since the camera may
				// send stream data right after it on the same connection.
				if (commandType == RtspCommandType.Play && !isServerPlay)
				{
					chunkSize = 1;
				}

				buffer = ReadMessage(stream, terminator, chunkSize, out length);
			}

			// length, not buffer.Length, limits decoding; the rest of the buffer is unused zero
			// bytes.
			string response = Encoding.UTF8.GetString(buffer, 0, length);
			return response;
		}
		catch (Exception ex)
		{
			Logger.WriteExceptionInfo(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
		}

		return null;
	}

	private static byte[] ReadMessage(NetworkStream stream, byte[] terminator, int chunkSize, out int length)
	{
		byte[] buffer = new byte[1024 * 100]; // начальный размер. далее будет подстраиваться
		int expectedLength = -1;
		// кол-во принятых байтов, нужно для определения признака достижения конца данных
		int total = 0;

		int read;

		// Reads at most chunkSize bytes at offset total; the resize loop below keeps total +
		// chunkSize within the buffer, so the next read always has room. A Read returning 0 means
		// the peer closed the connection and ends the loop with whatever was received.
		while ((read = stream.Read(buffer /* буфер для сохранения принятого сообщения */, total, chunkSize)) > 0)
		{
			total += read;

			// если буфер исчерпан, удвоим его размер, чтобы вместить новую порцию данных
			while ((long)total + chunkSize > buffer.Length)
			{
				// Stops before buffer.Length * 2 could overflow int.
				if (buffer.Length >= int.MaxValue / 2)
				{
					throw new InvalidDataException("Размер сообщения RTSP превышает допустимый размер буфера");
				}

				Array.Resize<byte>(ref buffer, buffer.Length * 2);
			}

			// если конец сообщения не определен
			if (expectedLength == -1)
			{
				// Searches only the bytes received so far. The headers are complete only once the
				// empty line after them has arrived.
				int headerEnd = ByteArrayUtils.IndexOf( // определяем конец заголовков
								buffer,
								terminator, // 0xD, 0xA, 0xD, 0x A
								0, // откуда
								total // сколько байт
								);

				// Zero or negative means the terminator has not arrived yet, or it sits at offset
				// 0 with no headers before it. In both cases reading goes on.
				if (headerEnd <= 0)
				{
					continue;
				}

				// Only the header part before the terminator is matched, so a "Content-Length"
				// string inside the body cannot be picked up.
				Match match = Regex.Match(Encoding.UTF8.GetString(buffer, 0, headerEnd), "Content-Length\\s*:\\s*(?<value>\\d+)", RegexOptions.IgnoreCase);

				int contentLength;

				// With no Content-Length header, or a value of zero, the message ends at the blank
				// line, and reading stops right away.
				if (!int.TryParse(match.Groups["value"].Value, out contentLength) || contentLength == 0)
				{
					break;
				}

				// начало сообщения + размер + 0xD,0xA,0xD,0x A
				long messageLength = (long)headerEnd + contentLength + terminator.Length;

				// Rejects a Content-Length that would make the expected size reach the same limit
				// the buffer growth enforces.
				if (messageLength >= int.MaxValue / 2)
				{
					throw new InvalidDataException("Недопустимое значение Content-Length в ответе RTSP");
				}

				expectedLength = (int)messageLength;

				// The body is not fully received yet. Later passes skip header parsing and check
				// only total against expectedLength.
				if (total < expectedLength)  // ожидаем когда будет прочитано нужное кол-во байтов
				{
					continue;
				}

				break;
			}

			// завершаем прием когда прочитано определенное кол-во данных
			if (total >= expectedLength)
			{
				break;
			}
		}

		// total can be larger than expectedLength when one read brings in bytes past the end of
		// the message. Those bytes are returned as part of the response.
		length = total;

		return buffer;
	}
	#endregion

	#region Методы

	private void ApplySettings(RtspStreamOptions options)
	{
		Settings = options;

		// Credentials
		Login = options.Login;
		Password = options.Password;

		// Base variables
		Host = options.Realm;
		Port = options.ChannelNumber;
		Path = options.SessionCookie;
		IsNarrowBandwidth = options.IsNarrowBandwidth;
		IsIpv6Enabled = options.IsIpv6Enabled;

		// Throws ConnectionException for a video format with no matching descriptor, so the
		// constructor fails when no format is selected.
		StreamDescriptor = CreateRtspStreamInfo(Settings.VideoFormat);

		// Every field copied below must be set before ApplyOptions, which then receives the full
		// option set.
		StreamDescriptor.IsPrimary = false;

		StreamDescriptor.Host = Host;
		StreamDescriptor.Port = Port;
		StreamDescriptor.IsIpv6Enabled = IsIpv6Enabled;
		StreamDescriptor.Path = Path;
		StreamDescriptor.Login = Login;
		StreamDescriptor.Password = Password;
		StreamDescriptor.AutoReconnect = options.AutoReconnect;
		StreamDescriptor.IsTcpAllowed = options.IsTcpAllowed;
		StreamDescriptor.EnableSnapshot = options.EnableSnapshot;
		StreamDescriptor.TransportType = options.TransportType;
		StreamDescriptor.PlaybackFlags = default(PlaybackFlags);
		StreamDescriptor.IsUdpAllowed = options.IsUdpAllowed;

		// Полня строка подключения rtsp
		StreamDescriptor.RequestUrl = string.Format("rtsp://{0}:{1}{2}",
				Host,
				Port,
				Path
			);

		StreamDescriptor.ApplyOptions(options);
	}

	/// <summary>
	/// Создает информацию о потоках для подключения к RTSP камере
	/// </summary>
	/// <param name="videoFormat">Формат видеопотока</param>
	protected virtual ChannelSetupContext CreateRtspStreamInfo(VideoStreamFormats videoFormat)
	{
		ChannelSetupContext streamInfo;

		switch (videoFormat)
		{
			// Режим MPEG-4
			case VideoStreamFormats.Mpeg4:
				{
					streamInfo = new H264SdpVideoMedia();
					break;
				}
			// Режим MPEG-2
			case VideoStreamFormats.Mpeg2:
				{
					streamInfo = new AlternateStreamInfoB();
					break;
				}
			// Режим MJPEG
			case VideoStreamFormats.MJpeg:
				{
					streamInfo = new JpegSessionDescriptor();
					break;
				}
			// Режим H.264
			case VideoStreamFormats.H264:
				{
					streamInfo = new HevcSdpFilter();
					break;
				}
			default:
				{
					throw new ConnectionException("Не выбран видеоформат при попытке подключения RTSP {4A43C137-9023-441F-A54B-65ED93BA91A6}");
				}
		}

		return streamInfo;
	}

	/// <summary>
	/// Признак наличия учетных данных для авторизации
	/// </summary>
	public bool HasCredentials
	{
		get
		{
			return !string.IsNullOrEmpty(Login) || !string.IsNullOrEmpty(Password);
		}
	}

	/// <summary>
	/// Выполняет последовательные шаги для установки соединения :
	/// OPTION              направляется камере для узнавания ее возможностей
	/// DESCRIBE          направляется камере для определения количества потоков, типов потоков данных и кодеков, используемых в данной камере
	/// SETUP              дается начальная установка параметров потока
	/// PLAY               запускает поток
	/// </summary>
	public virtual bool Open()
	{
		try
		{
			Logger.WriteInfo("Подключается по RTSP" + Environment.NewLine + "Тип: " + StreamTypeName);

			if (!EnsureConnected())
			{
				return false;
			}

			// не удалось обменяться OPTIONS и повторно подключиться
			if (!SendOptions() && !EnsureConnected())
			{
				return false;
			}

			// не DESCRIBE
			if (!SendDescribe())
			{
				return false;
			}

			// StreamType is filled in from the SDP while the DESCRIBE response is processed, so it
			// can only be checked after SendDescribe.
			if (StreamType == NetworkStreamType.Nothing)
			{
				return false;
			}

			// нет потока только для Audio
			if (StreamType == NetworkStreamType.VideoAndAudio
			    || StreamType == NetworkStreamType.VideoOnly
			    || StreamType == NetworkStreamType.VideoAndAudioAndMetadata
				|| StreamType == NetworkStreamType.VideoAndMetadata)
			{
				if (!SetupVideo())
				{
					return false;
				}
			}

			// нет потока только для Video
			if (StreamType == NetworkStreamType.VideoAndAudio || StreamType == NetworkStreamType.AudioOnly
				|| StreamType == NetworkStreamType.VideoAndAudioAndMetadata)
			{
				if (!SetupAudio())
				{
					return false;
				}
			}

			// аудио выход
			if (StreamType == NetworkStreamType.AudioOutput && !SetupAudioOutput())
			{
				return false;
			}

			// не у всех устройств есть метаданные
			if ((StreamType == NetworkStreamType.MetadataOnly
				|| StreamType == NetworkStreamType.VideoAndMetadata
				|| StreamType == NetworkStreamType.VideoAndAudioAndMetadata))
			{
				if (!SetupMetadata())
				{
					return false;
				}
			}

			// не PLAY
			if (!Play())
			{
				return false;
			}

			return true;
		}
		catch (Gardalor.IpDevices.Exceptions.UnauthorizedException)
		{
			throw;
		}
		catch (StreamFormatException)
		{
			throw;
		}
		catch (Exception ex)
		{
			Logger.WriteExceptionInfo(ex, "Не удалось подключиться по RTSP");
			return false;
		}
	}

	/// <summary>
	/// Отключиться от RTSP сервера
	/// </summary>
	public virtual bool Close2()
	{
		try
		{
			return SendTeardown();
		}
		catch (Exception ex)
		{
			Logger.WriteExceptionInfo(ex, "");
			return false;
		}
	}

	/// <summary>
	/// Обмен OPTIONS с устройством
	/// </summary>
	protected bool SendOptions()
	{
		string request = BuildOptionsRequest();

		Logger.WriteInfo(
						"Начинается отправление OPTIONS." + Environment.NewLine +
						"Запрос: " + HideCredentials(request)
					);

		string response = string.Empty;

		if (!ExchangeMessage(request, out response, Timeout, RtspCommandType.Options))
		{
			return false;
		}

		Logger.WriteInfo(
						"Принят ответ на запрос OPTIONS." + Environment.NewLine +
						"Ответ: " + response
					);

		bool result = ProcessOptionsResponse(response);

		// The first OPTIONS is sent without credentials. A 401 sets AuthType in
		// ValidateOptionsResponse, so the second request is built with an Authorization header. A
		// failure with AuthType still NoAuth is returned without a retry.
		if (!result && AuthType != AuthenticationType.NoAuth)
		{
			request = BuildOptionsRequest();

			Logger.WriteInfo(
							"Начинается отправление OPTIONS." + Environment.NewLine +
							"Запрос: " + HideCredentials(request)
						);

			if (!ExchangeMessage(request, out response, Timeout, RtspCommandType.Options))
			{
				return false;
			}

			Logger.WriteInfo(
							"Принят ответ на запрос OPTIONS." + Environment.NewLine +
							"Ответ: " + response
						);

			result = ProcessOptionsResponse(response);
		}

		return result;
	}

	/// <summary>
	/// Создает буффер для запроса OPTIONS
	/// </summary>
	/// <returns>Строку для записи в RTSP логи</returns>
	protected virtual string BuildOptionsRequest()
	{
		// Each request builder takes and increments CSeq, so every sent request, retries included,
		// carries a new sequence number.
		string request = string
						.Format("OPTIONS rtsp://{0} RTSP/1.0\r\n", Target)
						+
						string.Format("CSeq: {0}\r\n", StreamDescriptor.CSeq++)
						+
						string.Format("User-Agent: {0}\r\n", StreamDescriptor.ProfileName);

		if (AuthType != AuthenticationType.NoAuth)
		{
			string authorization = BuildAuthorizationHeader("OPTIONS");
			request += authorization;
		}

		request += "\r\n";

		return request;
	}

	/// <summary>
	/// Анализирует OPTIONS ответ
	/// </summary>
	/// <param name="response">Ответ камеры</param>
	/// <returns>True, если ответ нас устраивает. False в противном случае</returns>
	protected virtual bool ValidateOptionsResponse(string response)
	{
		string code = SdpAttributeParser.GetValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });

		// An OPTIONS response without an "RTSP/1.0" status is treated as acceptable, not as an
		// error.
		if (string.IsNullOrEmpty(code))
		{
			return true;
		}

		// Convert.ToInt32 throws on a status token that is not numeric. Callers of Open catch that
		// and return false.
		int statusCode = Convert.ToInt32(code);
		if (statusCode == 401)
		{
			// The scheme is chosen from the text of the whole 401 response. If both appear,
			// "Basic" wins.
			if (response.Contains("Basic"))
			{
				AuthType = AuthenticationType.Basic;
			}
			else if (response.Contains("Digest"))
			{
				AuthType = response.Contains("qop") ? AuthenticationType.DigestAuthQop : AuthenticationType.DigestNoneQop;

				// The digest challenge from this 401 response is kept on StreamDescriptor. Every
				// Digest Authorization header built later reads its realm and nonce from it.
				StreamDescriptor.Authenticator = new DigestAuthenticator(response, "rtsp://" + (Host + ":" + Port + Path),
								"rtsp://" + (Host + ":" + Port + Path));
			}

			return false;

		}

		if (statusCode != 200)
		{
			return false;
		}
		if (response.IndexOf("GET_PARAMETER", StringComparison.InvariantCultureIgnoreCase) != -1)
		{
			StreamDescriptor.SupportsGetParameter = true;
		}

		return true;
	}

	/// <summary>
	/// Обмен DESCRIBE с камерой
	/// </summary>
	protected bool SendDescribe()
	{
		string request = BuildDescribeRequest();

		Logger.WriteInfo(
						"Начинается отправление DESCRIBE." + Environment.NewLine +
						"Запрос: " + HideCredentials(request)
					);

		string response;

		if (!ExchangeMessage(request, out response, Timeout, RtspCommandType.Describe))
		{
			return false;
		}

		Logger.WriteInfo(
						"Принят ответ на запрос DESCRIBE." + Environment.NewLine +
						"Ответ: " + response
					);


		bool result = ProcessDescribeResponse(response);

		// Same retry as OPTIONS: a 401 on the first DESCRIBE can switch AuthType, and the request
		// is then sent once more with credentials.
		if (!result && AuthType != AuthenticationType.NoAuth)
		{
			request = BuildDescribeRequest();

			Logger.WriteInfo(
							"Начинается отправление DESCRIBE." + Environment.NewLine +
							"Запрос: " + HideCredentials(request)
						);

			if (!ExchangeMessage(request, out response, Timeout, RtspCommandType.Describe))
			{
				return false;
			}

			Logger.WriteInfo(
							"Принят ответ на запрос DESCRIBE." + Environment.NewLine +
							"Ответ: " + response
						);


			result = ProcessDescribeResponse(response);
		}

		return result;
	}

	private void UpdateRequestUrl()
	{
		if (!StreamDescriptor.IsUdpAllowed)
		{
			int queryIndex = Path.IndexOf('?');
			string path = Path;

			if (queryIndex != -1)
			{
				path = Path.Substring(0, queryIndex);
			}

			StreamDescriptor.RequestUrl = string.Format("rtsp://{0}:{1}{2}", Host, Port, path);
		}
	}

	/// <summary>
	/// Создает буффер для запроса DESCRIBE
	/// </summary>
	/// <returns>Строка для записи в RTSP лог</returns>
	protected virtual string BuildDescribeRequest()
	{
		string request = string
						.Format("DESCRIBE rtsp://{0} RTSP/1.0\r\n", Target)
						+
						string.Format("CSeq: {0}\r\n", StreamDescriptor.CSeq++)
						+
						string.Format("User-Agent: {0}\r\n", StreamDescriptor.ProfileName)
						+
						"Accept: application/sdp\r\n";

		if (AuthType != AuthenticationType.NoAuth)
		{
			string authorization = BuildAuthorizationHeader("DESCRIBE");
			request += authorization;
		}

		request += "\r\n";

		return request;
	}

	/// <summary>
	/// Обмен SETUP VIDEO с камерой
	/// </summary>
	/// <returns>Результат</returns>
	protected bool SetupVideo()
	{
		UpdateRequestUrl();

		string request = BuildSetupVideoRequest();

		Logger.WriteInfo(
						"Начинается отправление SETUP VIDEO." + Environment.NewLine +
						"Запрос: " + HideCredentials(request)
					);

		string response;

		if (!ExchangeMessage(request, out response, Timeout, RtspCommandType.SetupVideo))
		{
			return false;
		}
		Logger.WriteInfo(
						"Принят ответ на запрос SETUP VIDEO." + Environment.NewLine +
						"Ответ: " + response
					);


		return ProcessSetupVideoResponse(response);
	}

	/// <summary>
	/// Создает буффер для запроса SETUP VIDEO
	/// </summary>
	/// <returns>Строка для записи в RTSP лог</returns>
	protected virtual string BuildSetupVideoRequest()
	{
		string uri = ResolveTransportUri(StreamDescriptor.VideoControlUrl, StreamDescriptor.RequestUrl, StreamDescriptor.VideoTrack);
		// Each SETUP takes two consecutive interleaved channel numbers, for RTP and RTCP. The
		// first track built gets 0-1 and the next gets 2-3, assuming the counter starts at 0.
		string transport = string.Format("Transport: RTP/AVP/TCP;unicast;interleaved={0}-{1}\r\n", StreamDescriptor.InterleavedChannel++, StreamDescriptor.InterleavedChannel++);

		// A SessionNumber of zero means no Blocksize header is sent.
		if (Settings.SessionNumber != 0)
		{
			transport += string.Format("Blocksize: {0}\r\n", Settings.SessionNumber);
		}

		return BuildSetupRequest(uri, transport);
	}

	/// <summary>
	/// Анализирует ответ на SETUP VIDEO
	/// </summary>
	/// <param name="response">Ответ от камеры</param>
	/// <returns>True, если ответ нас устраивает</returns>
	protected virtual bool ValidateSetupVideoResponse(string response)
	{
		string code = SdpAttributeParser.GetValue(response, "RTSP/1.0", new char[] { ' ' }, new char[] { ' ' });


		return code != string.Empty && Convert.ToInt32(code) == 200;
	}

	/// <summary>
	/// Обмен SETUP AUDIO с камерой
	/// </summary>
	protected bool SetupAudio()
	{
		UpdateRequestUrl();

		string request = BuildSetupAudioRequest();

		Logger.WriteInfo(
						"Начинается отправление SETUP AUDIO." + Environment.NewLine +
						"Запрос: " + HideCredentials(request)
					);

		string response;

		if (!ExchangeMessage(request, out response, Timeout, RtspCommandType.SetupAudio))
		{
			return false;
		}

		Logger.WriteInfo(
						"Принят ответ на запрос SETUP AUDIO." + Environment.NewLine +
						"Ответ: " + response
					);

		return ProcessSetupAudioResponse(response);
	}

	protected bool SetupAudioOutput()
	{
		UpdateRequestUrl();

		string request = BuildSetupAudioOutputRequest();

		Logger.WriteInfo(
						"Начинается отправление SETUP AUDIO OUTPUT." + Environment.NewLine +
						"Запрос: " + HideCredentials(request)
					);

		string response;

		if (!ExchangeMessage(request, out response, Timeout, RtspCommandType.SetupAudio))
		{
			return false;
		}

		Logger.WriteInfo(
						"Принят ответ на запрос SETUP AUDIO OUTPUT." + Environment.NewLine +
						"Ответ: " + response
					);

		// The response is checked here and then checked again on return, so a descriptor update
		// made by the audio output processing runs twice when it succeeds.
		if (StreamType == NetworkStreamType.AudioOutput && !ProcessSetupAudioOutputResponse(response))
		{
			return false;
		}


		return ProcessSetupAudioOutputResponse(response);
	}

	protected virtual string BuildSetupAudioOutputRequest()
	{
		return string.Empty;
	}

	/// <summary>
	/// Создает буффер для запроса SETUP AUDIO
	/// </summary>
	/// <returns>Строка для записи в RTSP лог</returns>
	protected virtual string BuildSetupAudioRequest()
	{
		string uri = ResolveTransportUri(StreamDescriptor.AudioControlUrl, StreamDescriptor.RequestUrl, StreamDescriptor.AudioTrack);
		string transport = string.Format("Transport: RTP/AVP/TCP;unicast;interleaved={0}-{1}\r\n", StreamDescriptor.InterleavedChannel++, StreamDescriptor.InterleavedChannel++);

		return BuildSetupRequest(uri, transport);
	}

	/// <summary>
	/// Анализирует ответ на SETUP AUDIO
	/// </summary>
	/// <param name="response">Ответ с камеры</param>
	/// <returns>Результат анализа</returns>
	protected virtual bool ValidateAudioOutputResponse(string response)
	{
		return ValidateSetupAudioResponse(response);
	}

	/// <summary>
	/// Обмен SETUP METADATA с камерой
	/// </summary>
	protected bool SetupMetadata()
	{
		UpdateRequestUrl();

		string request = BuildSetupMetadataRequest();

		Logger.WriteInfo(
						"Начинается отправление SETUP METADATA." + Environment.NewLine +
						"Запрос: " + HideCredentials(request)
					);

		string response;

		if (!ExchangeMessage(request, out response, Timeout, RtspCommandType.SetupMetadata))
		{
			return false;
		}

		Logger.WriteInfo(
						"Принят ответ на запрос SETUP METADATA." + Environment.NewLine +
						"Ответ: " + response
					);

		return ProcessSetupMetadataResponse(response);
	}

	/// <summary>
	/// Создает буффер для запроса SETUP METADATA
	/// </summary>
	/// <returns>Строка для записи в RTSP лог</returns>
	protected virtual string BuildSetupMetadataRequest()
	{
		string uri = ResolveTransportUri(StreamDescriptor.MetadataControlUrl, StreamDescriptor.RequestUrl, StreamDescriptor.MetadataTrack);
		string transport = string.Format("Transport: RTP/AVP/TCP;unicast;interleaved={0}-{1}\r\n", StreamDescriptor.InterleavedChannel++, StreamDescriptor.InterleavedChannel++);

		return BuildSetupRequest(uri, transport);
	}

	/// <summary>
	/// Обмен PLAY с камерой
	/// </summary>
	protected virtual bool Play()
	{
		string request = BuildPlayRequest();

		Logger.WriteInfo(
						"Начинается отправление PLAY." + Environment.NewLine +
						"Запрос: " + HideCredentials(request)
					);

		string response;

		if (!ExchangeMessage(request, out response, Timeout, RtspCommandType.Play))
		{
			return false;
		}

		Logger.WriteInfo(
						"Принят ответ на запрос PLAY." + Environment.NewLine +
						"Ответ: " + response
					);


		return ValidatePlayResponse(response);
	}

	/// <summary>
	/// Создает буффер для запроса PLAY
	/// </summary>
	/// <returns>Строка для записи в RTSP лог</returns>
	protected virtual string BuildPlayRequest()
	{
		// A configured PlayRange is sent as an absolute clock range. Otherwise playback starts
		// from the beginning with npt=0.000-.
		string range = !string.IsNullOrEmpty(Settings.PlayRange)
						?
						string.Format("clock={0}", Settings.PlayRange)
						:
						"npt=0.000-";

		string request = string.Format("PLAY {0} RTSP/1.0\r\n", StreamDescriptor.RequestUrl)
						+
						string.Format("CSeq: {0}\r\n", StreamDescriptor.CSeq++)
						+
						string.Format("User-Agent: {0}\r\n", StreamDescriptor.ProfileName)
						+
						string.Format("Session: {0}\r\n", StreamDescriptor.SessionId)
						+
						string.Format("Range: {0}\r\n", range);

		if (AuthType != AuthenticationType.NoAuth)
		{
			string authorization = BuildAuthorizationHeader("PLAY");
			request += authorization;
		}

		request += "\r\n";

		return request;
	}

	/// <summary>
	/// Обмен TEARDOWN с камерой
	/// </summary>
	protected bool SendTeardown()
	{
		string request = BuildTeardownRequest();

		Logger.WriteInfo(
						"Начинается отправление TEARDOWN." + Environment.NewLine +
						"Запрос: " + HideCredentials(request)
					);

		string response;

		if (!ExchangeMessage(request, out response, Timeout, RtspCommandType.Teardown))
		{
			return false;
		}

		Logger.WriteInfo(
						"Принят ответ на запрос TEARDOWN." + Environment.NewLine +
						"Ответ: " + response
					);


		return ValidateTeardownResponse(response);
	}

	/// <summary>
	/// Создает буффер для запроса TEARDOWN
	/// </summary>
	/// <returns>Строка для записи в RTSP лог</returns>
	protected virtual string BuildTeardownRequest()
	{
		string request = string
						.Format("TEARDOWN {0} RTSP/1.0\r\n", StreamDescriptor.RequestUrl)
						+
						string.Format("CSeq: {0}\r\n", StreamDescriptor.CSeq++)
						+
						string.Format("User-Agent: {0}\r\n", StreamDescriptor.ProfileName)
						+
						string.Format("Session: {0}\r\n", StreamDescriptor.SessionId);

		if (AuthType != AuthenticationType.NoAuth)
		{
			string authorization = BuildAuthorizationHeader("TEARDOWN");
			request += authorization;
		}

		request += "\r\n";

		return request;
	}

	/// <summary>
	/// Выполняет обмен запрос-ответ с камерой
	/// </summary>
	/// <param name="request">Строка-команда, которая будет послана камере. 
	/// Например, OPTIONS или DISCRIBE, или SETUP с настройками
	/// </param>
	/// <param name="response">Строка-ответ на посланный запрос. Например, ответ на OPTIONS или ответ на DESCRIBE</param>
	/// <param name="bufferSize">Размер буффера для приема сообщений</param>
	/// <param name="commandType">Тип команды. Например, DESCRIBE или 
	/// SETUP VIDEO или SETUP AUDIO
	/// </param>
	/// <returns>True, если обмен успешно выполнен</returns>
	protected bool ExchangeMessage(string request, out string response, int bufferSize, RtspCommandType commandType)
	{
		response = string.Empty;

		try
		{
			if (!SendCommand(request, commandType))
			{
				Logger.WriteInfo("Неудача при посылке сообщения " + commandType.ToString() + " камере по протоколу RTSP.");
				return false;
			}
			// A null or empty response counts as a failed exchange, even if the send succeeded.
			if (string.IsNullOrEmpty(response = ReceiveResponse(bufferSize, commandType)))
			{
				Logger.WriteInfo("Неудача при приеме сообщения " + commandType.ToString() + " с камеры по протоколу RTSP.");
				return false;
			}
		}
		catch (Exception ex)
		{
			Logger.WriteExceptionInfo(ex, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
			return false;
		}

		return true;
	}

	/// <summary>
	/// Анализирует ответ на OPTIONS
	/// </summary>
	/// <param name="response">Ответ камеры</param>
	private bool ProcessOptionsResponse(string response)
	{
		if (!ValidateOptionsResponse(response))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Анализирует ответ на DESCRIBE
	/// </summary>
	/// <param name="response">Ответ на DESCRIBE от камеры</param>
	private bool ProcessDescribeResponse(string response)
	{
		if (!ValidateDescribeResponse(response))
		{
			return false;
		}

		return StreamDescriptor.ProcessDescribeResponse(response, false);
	}

	/// <summary>
	/// Анализирует ответ на SETUP VIDEO
	/// </summary>
	/// <param name="response"> Ответ на SETUO VIDEO от камеры</param>
	/// <returns> True, если это выполнено без ошибок</returns>
	private bool ProcessSetupVideoResponse(string response)
	{
		if (!ValidateSetupVideoResponse(response))
		{
			return false;
		}

		return StreamDescriptor.ProcessSetupVideoResponse(response, false);
	}

	/// <summary>
	/// Обработка ответа SETUP AUDIO
	/// </summary>
	/// <param name="response">Ответ на SETUP AUDIO от камеры</param>
	/// <returns> True, если это выполнено без ошибок</returns>
	private bool ProcessSetupAudioResponse(string response)
	{
		if (!ValidateSetupAudioResponse(response))
		{
			return false;
		}

		return StreamDescriptor.ProcessSetupAudioResponse(response, false);
	}

	/// <summary>
	/// Обработка ответа SETUP AUDIO OUTPUT
	/// </summary>
	/// <param name="response">Ответ на SETUP AUDIO OUTPUT от камеры</param>
	/// <returns> True, если это выполнено без ошибок</returns>
	private bool ProcessSetupAudioOutputResponse(string response)
	{
		if (!ValidateAudioOutputResponse(response))
		{
			return false;
		}

		return StreamDescriptor.ProcessSetupAudioOutputResponse(response, false);
	}

	/// <summary>
	/// Обработка ответа SETUP METADATA
	/// </summary>
	/// <param name="response">Ответ на SETUP METADATA от камеры</param>
	/// <returns> True, если это выполнено без ошибок</returns>
	private bool ProcessSetupMetadataResponse(string response)
	{
		if (!ValidateMetadataResponse(response))
		{
			return false;
		}

		return StreamDescriptor.ProcessSetupMetadataResponse(response);
	}

	/// <summary>
	/// Производит подключение к потоку данных с видеокамеры по протоколу RTSP
	/// </summary>
	/// <param name="videoHandler">Делегат, извещающий о случае получения видеоданных</param>
	/// <param name="audioHandler">Делегат, извещающий о случае получения аудиоданных</param>
	/// <param name="metadataHandler">Делегат, извещающий о случае получения метаданных</param>
	/// <param name="errorHandler">Делегат, извещающий об ошибке подключения к камере</param>
	[Obsolete("Устарело от 23.12.2013. Оставлено для совместимости со старыми реализациями")]
	public virtual void StartReceiving(DataChunkHandler videoHandler, DataChunkHandler audioHandler, DataChunkHandler metadataHandler, Action<ByteDataChunk> errorHandler)
	{
		List<RtpChannel> channels = new List<RtpChannel>();

		#region Видео

		if (StreamDescriptor.StreamType == NetworkStreamType.VideoAndAudio
		    || StreamDescriptor.StreamType == NetworkStreamType.VideoOnly
		    || StreamDescriptor.StreamType == NetworkStreamType.VideoAndAudioAndMetadata
		    || StreamDescriptor.StreamType == NetworkStreamType.VideoAndMetadata)
		{
			// Convert.ToByte throws if a channel number from SETUP falls outside 0..255.
			RtpChannel videoChannel = new RtpChannel(Convert.ToByte(StreamDescriptor.VideoRtpChannel), Convert.ToByte(StreamDescriptor.VideoRtcpChannel), StreamDescriptor.VideoMediaInfo, null, false, videoHandler, errorHandler);
			channels.Add(videoChannel);
		}

		#endregion Видео

		#region Аудио

		if (StreamDescriptor.StreamType == NetworkStreamType.VideoAndAudio
		    || StreamDescriptor.StreamType == NetworkStreamType.AudioOnly
		    || StreamDescriptor.StreamType == NetworkStreamType.VideoAndAudioAndMetadata)
		{
			RtpChannel audioChannel = new RtpChannel(Convert.ToByte(StreamDescriptor.AudioRtpChannel), Convert.ToByte(StreamDescriptor.AudioRtcpChannel), StreamDescriptor.AudioMediaInfo, null, false, audioHandler, errorHandler);
			channels.Add(audioChannel);
		}

		#endregion Аудио

		#region Метаданные

		// A metadata channel is added only together with video. MetadataOnly sets up a metadata
		// track in Open but gets no receiving channel here, and would end up in the exception
		// below if nothing else is added.
		if (StreamDescriptor.StreamType == NetworkStreamType.VideoAndMetadata || StreamDescriptor.StreamType == NetworkStreamType.VideoAndAudioAndMetadata)
		{
			RtpChannel metadataChannel = new RtpChannel(Convert.ToByte(StreamDescriptor.MetadataRtpChannel), Convert.ToByte(StreamDescriptor.MetadataRtcpChannel), StreamDescriptor.MetadataMediaInfo, null, false, metadataHandler, errorHandler);
			channels.Add(metadataChannel);
		}

		#endregion Метаданные

		// No channel is created for AudioOutput or MetadataOnly, so those stream types end up in
		// the exception below.
		if (channels.Count > 0)
		{
			// Новый asynchronous traffic сборщик информации
			RtspRtpSession session = new RtspRtpSession(AudioStream, VideoStream, MetadataStream, channels, StreamDescriptor, AuthType);
			RtspDataReceiver receiver = new RtspDataReceiver();
			receiver.InitializeParameters(session);
			receiver.StartReceiving();
		}
		else
		{
			throw new ApplicationException("Не удалось запустить прием данных по RTSP");
		}
	}

	protected string BuildAuthorizationHeader(string method)
	{
		return BuildAuthorizationHeader(method, AuthType, Login, Password, StreamDescriptor);
	}

	/// <summary>
	/// Создает заголовок авторизации
	/// </summary>
	/// <param name="method">Команда для камеры: OPTIONS, DESCRIBE, PLAY, TEARDOWN, SETUP</param>
	/// <param name="authType">Метод авторизации</param>
	/// <param name="login">Логин для авторизации</param>
	/// <param name="password">Пароль для авторизации</param>
	/// <param name="streamInfo">Информация о потоках для подключения к камере</param>
	public static string BuildAuthorizationHeader(string method, AuthenticationType authType, string login, string password, ChannelSetupContext streamInfo)
	{
		string value = "";

		// With NoAuth or an unknown type, value stays empty and an Authorization line with no
		// value is returned. Callers add the header only when AuthType is not NoAuth.
		if (authType == AuthenticationType.Basic)
		{
			value = "Basic " + AuthenticationHelper.CreateBasicAuthValue(login, password);
		}
		else if (authType == AuthenticationType.DigestNoneQop)
		{
			value = "Digest " + AuthenticationHelper.BuildDigestAuthorization(
								login,
								password,
								streamInfo.Authenticator.Realm,
								streamInfo.Authenticator.Nonce,
								method,
								streamInfo.Authenticator.Username,
								streamInfo.Authenticator.Password
							);
		}
		else if (authType == AuthenticationType.DigestAuthQop)
		{
			// NonceCount is incremented before each qop Digest header, so every request
			// authenticated this way sends a higher nonce count.
			value = "Digest " + AuthenticationHelper.BuildQopDigestAuthorization(
								login,
								password,
								streamInfo.Authenticator.Realm,
								streamInfo.Authenticator.Nonce,
								++streamInfo.Authenticator.NonceCount,
								streamInfo.Authenticator.ClientNonce,
								streamInfo.Authenticator.Qop,
								method,
								streamInfo.Authenticator.Username,
								streamInfo.Authenticator.Password
							);
		}

		return string.Format("Authorization: {0}\r\n", value);
	}

	protected static string ResolveTransportUri(string controlUrl, string requestUrl, string track)
	{
		string uri;

		if (controlUrl == "")
		{
			// Substring throws if requestUrl is empty.
			string suffix = requestUrl.Substring(requestUrl.Length - 1) == "/" ? track : "/" + track;
			uri = requestUrl + suffix;
		}
		else
		{
			uri = controlUrl;
		}

		return uri;
	}

	protected string BuildSetupRequest(string uri, string transport)
	{
		string request = string.Format("SETUP {0} RTSP/1.0\r\n", uri)
					 +
					 string.Format("CSeq: {0}\r\n", StreamDescriptor.CSeq++)
					 +
					 string.Format("User-Agent: {0}\r\n", StreamDescriptor.ProfileName);
		// Extra headers from subclasses go before Transport, Session and Authorization.
		string headers = GetSetupHeaders();
		request = request + headers + transport;

		// The first SETUP has no session yet, so the header is sent only once a session id has
		// been stored.
		if (!string.IsNullOrEmpty(StreamDescriptor.SessionId))
		{
			string session = string.Format("Session: {0}\r\n", StreamDescriptor.SessionId);
			request += session;
		}

		if (AuthType != AuthenticationType.NoAuth)
		{
			string authorization = BuildAuthorizationHeader("SETUP");
			request += authorization;
		}

		request += "\r\n";

		return request;
	}

	protected virtual string GetSetupHeaders()
	{
		return string.Empty;
	}
	#endregion
}
