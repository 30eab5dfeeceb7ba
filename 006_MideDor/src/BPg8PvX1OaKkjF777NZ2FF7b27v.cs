/*
 * Drives an RTSP session with a camera and frames outgoing payloads for interleaved transport.
 * InterleavedFrame2 prefixes a payload with a four-byte interleaved header. RtspSession5 runs the
 * handshake in a fixed order: Connect, DESCRIBE, one SETUP per track that the stream type calls
 * for, then PLAY. Each step goes through SendAndReceive, which calls the abstract send and receive
 * methods and hands the text to a per-command check. Subclasses build requests, parse replies and
 * keep protocol state in sessionState; the static SendCommand and ReadResponse provide plain
 * NetworkStream I/O for them.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MideDor.DevCon.Obdalix.Basic.RTP.Core;

// =============================================================================================================================
// .: RTSP ( Вспомогательные структуры для обработки потоков данных ) :.
// =============================================================================================================================
#region [ Вспомогательные структуры для обработки потоков данных ]

public class InterleavedFrame2
{
	/// <summary>
	/// Returns a new array four bytes longer than content, with the payload starting at offset 4; a
	/// null content throws on the Length access.
	/// </summary>
	public static byte[] Wrap(byte[] content)
	{
		// An empty payload gets no header and is returned as the same array instance.
		if( content.Length < 1 ) return content;

		// 4 байта заголовка, поэтому +4
		byte[] result = new byte[ content.Length + 4 ];

		// заголовок: '$', 1, потом старший/младший байты длины контента
		result[0] = 0x24;
		// The channel byte is always 1 here, whatever the payload carries.
		result[1] = 1;
		// Only the low 16 bits of the length are written, big-endian; for 300 bytes this gives
		// 0x01 then 0x2C.
		result[2] = (byte)(content.Length >> 8);
		result[3] = (byte)(content.Length);

		System.Buffer.BlockCopy( content, 0, result, 4, content.Length);
		return result;
	}
}

#endregion


// =============================================================================================================================
// .: Вспомогательные структуры. :.
// =============================================================================================================================
#region [ Вспомогательные структуры ]
public struct StreamFlags
{
	/// <summary>
	/// Plain flags that Reset clears together; being a struct, a copy has its own flags.
	/// </summary>
	public bool IsRtpListeningRequest;
	public bool ResponseReceived;
	public void Reset()
	{
		IsRtpListeningRequest = false;
		ResponseReceived = false;
	}
}
#endregion


#region [ абстрактный класс - обертка ]
/// <summary>
/// Base for RTSP sessions; subclasses supply transport, request building and response checks, while
/// this class fixes the order of the handshake.
/// </summary>
public abstract class RtspSession5
{
	// данные по соединению с камерой
	#region [ Rtsp: свойства и поля ]
	protected string Host;
	protected int Port;
	protected string Path;
	protected bool EnableAuthentication;
	protected bool EnableKeepAlive;
	protected string UserName;
	protected string Password;
	protected AuthenticationType AuthScheme;
	/// <summary>
	/// Holds parsed session data such as stream type, path query and content base; no code here
	/// assigns it, so it must be set before StreamType or any Send step is used.
	/// </summary>
	protected RtspParserBase5 sessionState;
	/// <summary>
	/// Milliseconds passed to every receive call by the Send methods.
	/// </summary>
	protected int ReadTimeout = 200;
	protected byte[] HeaderTerminator = { 0xD, 0xA, 0xD, 0xA }; // конец заголовка Rtsp - сообщения: два перевода строки (0xD - возврат каретки, 0xA – перевод строки).
	#endregion

	// конструктор
	public RtspSession5(string userName, string password, RtspStreamType streamType, string host, int port, string path, bool enableAuthentication, bool enableKeepAlive)
	{
		UserName = userName;
		Password = password;
		Host = host;
		Port = port;
		Path = path;
		EnableAuthentication = enableAuthentication;
		EnableKeepAlive = enableKeepAlive;
	}

	public RtspParserBase5 State
	{
		get { return sessionState; }
	}

	public RtspStreamType StreamType
	{
		get { return sessionState.ResultStreamType2; }
		set { sessionState.ResultStreamType2 = value; }
	}

	/// <summary>
	/// заданы ли учетные данные
	/// </summary>
	public bool HasCredentials
	{
		get
		{
			// True when either the user name or the password is non-empty; false only when both
			// are null or empty.
			if(String.IsNullOrEmpty(UserName) && String.IsNullOrEmpty(Password))
				return false;
			else
				return true;
		}
	}

	// подготовка RTSP - взаимодействия.
	public virtual bool EstablishSession()
	{
		if(!Connect()) return false;
		if(!SendDescribe()) return false;
		// StreamType is read only after DESCRIBE, so the describe handling is what decides which
		// SETUP steps follow.
		if(StreamType == RtspStreamType.Unknown) return false;
		// Video SETUP is sent for the four stream types that include video; for example
		// VideoAndMetadata sends video and metadata SETUP but no audio SETUP.
		if(StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.VideoOnly || StreamType == RtspStreamType.VideoaAndAudioAndMetadata || StreamType == RtspStreamType.VideoAndMetadata)
		{
			if(!SendSetupVideo()) return false;
		}

		if(StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.AudioOnly || StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
		{
			if(!SendSetupAudio()) return false;
		}

		if(StreamType == RtspStreamType.VideoAndMetadata || StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
		{
			if(!SendSetupMetadata()) return false;
		}

		// PLAY comes last and only after every required SETUP succeeded; any false step stops the
		// sequence at once.
		if(!SendPlay()) return false;
		return true;
	}

	public virtual bool StopSession()
	{
		try
		{
			// Exceptions from TEARDOWN are logged and turned into false, so stopping never throws.
			return SendTeardown();
		}
		catch(Exception ex)
		{
			Logger.WriteExceptionInfo(ex, "Ошибка при прерывании соединения с камерой по протоколу RTSP.");

			return false;
		}
	}

	#region [ методы внутренней кухни ]
	// чтение данных
	public abstract void StartReceiving(Action<byte[], bool> onVideo, Action<byte[], bool> onAudio, Action<byte[], bool> onMetadata, Action<byte[]> onOther, CancellationToken cancellationToken);

	protected abstract bool SendRequest(string request, RtspCommandType commandType);
	protected abstract string ReceiveResponse(int timeoutMilliseconds, RtspCommandType commandType);

	protected abstract bool Connect();
	protected abstract string BuildOptionsRequest();
	protected abstract bool CheckOptionsResponse(string response);

	protected abstract string BuildDescribeRequest();
	protected abstract bool CheckDescribeResponse(string response);

	protected abstract string BuildSetupVideoRequest();
	protected abstract bool CheckSetupVideoResponse(string response);

	protected abstract string BuildSetupAudioRequest();
	protected abstract bool CheckSetupAudioResponse(string response);

	protected abstract string BuildSetupMetadataRequest();
	protected abstract bool CheckSetupMetadataResponse(string response);

	protected abstract string BuildPlayRequest();
	protected abstract bool CheckPlayResponse(string response);

	protected abstract string BuildTeardownRequest();
	protected abstract bool CheckTeardownResponse(string response);
	#endregion

	public static bool SendCommand(NetworkStream stream, string request, RtspCommandType commandType)
	{
		try
		{
			// A null stream or a null or empty request returns false without writing anything.
			if(stream == null || string.IsNullOrEmpty(request))
				return false;

			// The request is written as UTF-8 bytes in a single Write call; write errors are
			// logged and reported as false.
			byte[] data = Encoding.UTF8.GetBytes(request);
			stream.Write(data, 0, data.Length);
			return true;
		}
		catch(Exception ex)
		{
			Logger.WriteExceptionInfo(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + request);
			return false;
		}
	}

	public static string ReadResponse(NetworkStream stream, byte[] terminator, int timeoutMilliseconds, RtspCommandType commandType)
	{
		try
		{
			// Teardown never reads a reply here and returns null, which SendAndReceive reports as
			// a receive failure.
			if(stream == null || commandType == RtspCommandType.Teardown)
				return null;

			byte[] buffer = new byte[102400];
			// для PLAY читаем по байту, чтобы не захватить данные потока после заголовка
			int chunkSize = 1;
			if(commandType != RtspCommandType.Play)
				chunkSize = 5120;

			int terminatorIndex = -1;
			int total = 0;
			int read = 0;
			while((read = stream.Read(buffer, total, chunkSize)) > 0)
			{
				total += read;
				// Keeps room for the next chunk by doubling the buffer; for example 100000 bytes
				// read plus a 5120 chunk exceeds 102400, so the buffer grows to 204800.
				while(total + chunkSize > buffer.Length)
					Array.Resize<byte>(ref buffer, buffer.Length * 2);

				if(commandType == RtspCommandType.Play)
				{
					// Only PLAY searches for the end of the header, after every byte; other
					// commands stop only when the stream goes quiet or closes.
					terminatorIndex = ByteSearch.IndexOf2(buffer, terminator, 0, total);
					if(terminatorIndex > 0)
						break;
				}

				// When no data is waiting, waits once for the timeout and stops if still nothing
				// arrived, so a slow camera can cut a reply short.
				if(!stream.DataAvailable)
				{
					ThreadHelper.Wait(timeoutMilliseconds);
					if(!stream.DataAvailable)
						break;
				}
			}
			return Encoding.UTF8.GetString(buffer, 0, total);
		}
		catch(Exception ex)
		{
			Logger.WriteExceptionInfo(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
			return null;
		}
	}

	protected bool SendOptions()
	{
		string request = BuildOptionsRequest();
		string response = string.Empty;
		if(!SendAndReceive(request, out response, ReadTimeout, RtspCommandType.Options)) return false;
		return CheckOptionsResponse(response);
	}

	protected bool SendDescribe()
	{
		bool result = false;
		string response = string.Empty;
		string request = string.Empty;
		int queryIndex = Path.IndexOf("?");
		// Keeps the query part of Path including the question mark, so "/live?ch=1" gives "?ch=1";
		// a question mark at index 0, or none, gives an empty query.
		sessionState.PathQuery = queryIndex > 0 ? Path.Substring(queryIndex) : "";

		request = BuildDescribeRequest();
		Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + request);
		if(!SendAndReceive(request, out response, ReadTimeout, RtspCommandType.Describe)) return false;
		Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);
		// The first check may fail when the camera asks for credentials.
		result = CheckDescribeResponse(response);

		// повтор запроса, если камера потребовала авторизацию
		if(!result && AuthScheme != AuthenticationType.None)
		{
			request = BuildDescribeRequest();
			Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + request);
			if(!SendAndReceive(request, out response, ReadTimeout, RtspCommandType.Describe)) return false;
			Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);
			result = CheckDescribeResponse(response);
		}
		return result;
	}

	protected bool SendSetupVideo()
	{
		string request, response;
		if(!sessionState.HasContentBase)
		{
			int queryIndex = Path.IndexOf("?");
			sessionState.ContentBase3 = string.Format("rtsp://{0}{1}", Host, queryIndex > 0 ? Path.Substring(0, queryIndex) : Path);
		}
		request = BuildSetupVideoRequest();
		Logger.Log("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + request);
		response = string.Empty;
		if(!SendAndReceive(request, out response, ReadTimeout, RtspCommandType.SetupVideo)) return false;
		Logger.Log("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + response);
		return CheckSetupVideoResponse(response);
	}

	/// <summary>
	/// Same send, log and check sequence as video SETUP, with no content base fallback.
	/// </summary>
	protected bool SendSetupAudio()
	{
		string request = BuildSetupAudioRequest();
		Logger.Log("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + request);
		string response = string.Empty;
		if(!SendAndReceive(request, out response, ReadTimeout, RtspCommandType.SetupAudio)) return false;
		Logger.Log("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + response);
		return CheckSetupAudioResponse(response);
	}

	protected bool SendSetupMetadata()
	{
		string request = BuildSetupMetadataRequest();
		Logger.Log("Начинается отправление SETUP METADATA." + Environment.NewLine + "Запрос: " + request);
		string response = string.Empty;
		if(!SendAndReceive(request, out response, ReadTimeout, RtspCommandType.SetupMetadata)) return false;
		Logger.Log("Принят ответ на запрос SETUP METADATA." + Environment.NewLine + "Ответ: " + response);
		return CheckSetupMetadataResponse(response);
	}

	protected bool SendPlay()
	{
		string request = BuildPlayRequest();
		Logger.Log("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + request);
		string response = string.Empty;
		// The PLAY command type makes ReadResponse read byte by byte and stop at the header end.
		if(!SendAndReceive(request, out response, ReadTimeout, RtspCommandType.Play)) return false;
		Logger.Log("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + response);
		return CheckPlayResponse(response);
	}

	protected bool SendTeardown()
	{
		string request = BuildTeardownRequest();
		Logger.Log("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + request);
		string response = string.Empty;
		// A false result here skips the response check and the reply log.
		if(!SendAndReceive(request, out response, ReadTimeout, RtspCommandType.Teardown)) return false;
		Logger.Log("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + response);
		return CheckTeardownResponse(response);
	}

	/// <summary>
	/// Returns true only when the send succeeded and the receive returned non-null text; response
	/// starts as an empty string and stays empty if sending fails.
	/// </summary>
	protected bool SendAndReceive(string request, out string response, int timeoutMilliseconds, RtspCommandType commandType)
	{
		response = string.Empty;
		try
		{
			if(!SendRequest(request, commandType))
			{
				Logger.Log("Неудача при посылке сообщения " + commandType.ToString() + " камере по протоколу RTSP.");
				return false;
			}
			if((response = ReceiveResponse(timeoutMilliseconds, commandType)) == null)
			{
				Logger.Log("Неудача при приеме сообщения " + commandType.ToString() + " с камеры по протоколу RTSP.");
				return false;
			}
		}
		catch(Exception ex)
		{
			// Exceptions from the subclass send or receive are logged and reported as false, so
			// callers only see a boolean.
			Logger.WriteExceptionInfo(ex, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
			return false;
		}
		return true;
	}
}
#endregion
