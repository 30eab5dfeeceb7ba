//------------------------------------------------------------------------------
/*
	Purpose : RTSP client for requesting, playing (streaming), and closing RTSP server
*/
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using MideDor.DevCon.Ganz.Basic.RTP.Core;
using RtspCommandType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType;
using RtspStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType;

/// <summary>
/// Base class for an RTSP client session. Subclasses supply the transport (Connect, SendRequest,
/// ReceiveResponse) and the text and checks for each request, and this class runs them in order.
/// StartSession runs connect, DESCRIBE, SETUP for the chosen tracks and PLAY, stopping at the first
/// step that returns false, and StopSession sends TEARDOWN. Each request step passes through
/// SendAndReceive with ResponseTimeout. The static WriteRequest and ReadRtspResponse helpers do
/// ASCII I/O on a NetworkStream that subclasses can call from their transport methods.
/// </summary>
public abstract class RtspSessionBase6
{
	// Variables ------------------------------------------
	protected string Password;
	/// <summary>
	/// Stored by the constructor but not used by the request helpers here, which pass
	/// ResponseTimeout instead.
	/// </summary>
	protected int _rtspTimeoutMs;
	protected string Credentials;
	protected bool UseTcpTransport;
	protected bool KeepAlive;

	protected string ServerAddress;
	protected string ResourcePath;

	/// <summary>
	/// Holds the stream state that StreamState and StreamType read and write; the constructor does
	/// not assign it.
	/// </summary>
	protected RtspSessionState2 StreamState2;

	/// <summary>
	/// Параметры используемого видеопотока.
	/// </summary>
	public RtspSessionState2 StreamState
	{
		get
		{
			return StreamState2;
		}
	}

	/// <summary>
	/// Тип проигрываемого потока.
	/// </summary>
	public RtspStreamType StreamType
	{
		get
		{
			return StreamState2.ActualStreamType;
		}
		set
		{
			StreamState2.ActualStreamType = value;
		}
	}

	// properties ------------------------------------------
	public bool HasAddress
	{
		get
		{
			// Returns false only when both the server address and the resource path are null or
			// empty, so either one alone is enough for true.
			if (string.IsNullOrEmpty(ServerAddress) && string.IsNullOrEmpty(ResourcePath))
			{
				return false;
			}

			return true;
		}
	}

	public abstract void StartReceiving(Action<byte[], bool> callbackVideo, Action<byte[], bool> callbackAudio, CancellationToken ct);


	#region Ctor

	public RtspSessionBase6(string serverAddress, string resourcePath, RtspStreamType streamType, string password, int rtspTimeoutMs, string credentials, bool useTcpTransport, bool keepAlive)
	{
		ServerAddress = serverAddress;
		ResourcePath = resourcePath;
		Password = password;
		_rtspTimeoutMs = rtspTimeoutMs;
		Credentials = credentials;
		UseTcpTransport = useTcpTransport;
		KeepAlive = keepAlive;
	}


	#endregion // Ctor


	#region Session

	/// <summary>
	/// Connects and runs DESCRIBE, SETUP (video and/or audio) and PLAY in turn
	/// </summary>
	/// <returns>True if every step succeeded</returns>
	public virtual bool StartSession()
	{
		if (!Connect())
		{
			return false;
		}

		if (!DescribeStream())
		{
			return false;
		}

		// StreamType is read only after DESCRIBE has been validated, so the value the describe
		// step leaves in StreamState2.ActualStreamType decides which SETUP requests follow. None
		// ends the start with false before any SETUP is sent.
		if (StreamType == RtspStreamType.None)
		{
			return false;
		}

		// VideoAndAudio satisfies both this test and the next one, so video is set up first and
		// then audio.
		if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.VideoOnly)
		{
			if (!SetupVideoTrack())
			{
				return false;
			}
		}

		if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.AudioOnly)
		{
			if (!SetupAudioTrack())
			{
				return false;
			}
		}

		if (!PlayStream())
		{
			return false;
		}

		return true;
	}

	public virtual bool StopSession()
	{
		try
		{
			// Exceptions from building or checking TEARDOWN are logged and reported as false, so
			// stopping never throws from here.
			return TeardownStream();
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "");
			return false;
		}
	}

	#endregion // Session


	#region Ask RTSP

	// Scope ------------------------------------------

	protected abstract bool Connect();

	protected abstract string BuildDescribeRequest();

	protected abstract bool ValidateDescribeResponse(string response);

	protected abstract string BuildSetupVideoRequest();

	protected abstract bool ValidateSetupVideoResponse(string response);

	protected abstract string BuildSetupAudioRequest();

	protected abstract bool ValidateSetupAudioResponse(string response);

	protected abstract string BuildPlayRequest();

	protected abstract bool ValidatePlayResponse(string response);

	protected abstract string BuildTeardownRequest();

	protected abstract bool ValidateTeardownResponse(string response);

	/// <summary>
	/// Request (by invoking SendAndReceive) DESCRIBE and check the response
	/// </summary>
	/// <returns>True if the response was accepted</returns>
	protected bool DescribeStream()
	{
		// Each step helper follows the same pattern: build the request, log it, exchange it
		// through SendAndReceive, log the reply, and let the subclass validator decide the result.
		string command = BuildDescribeRequest();

		Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + command);

		string response = string.Empty;
		if (!SendAndReceive(command, out response, this.ResponseTimeout, RtspCommandType.Describe))
		{
			return false;
		}

		Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);

		return ValidateDescribeResponse(response);
	}

	/// <summary>
	/// Request (by invoking SendAndReceive) to setup the video track
	/// </summary>
	/// <returns>True if the response was accepted</returns>
	protected bool SetupVideoTrack()
	{
		string command = BuildSetupVideoRequest();

		Logger.Log("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + command);

		string response = string.Empty;
		if (!SendAndReceive(command, out response, this.ResponseTimeout, RtspCommandType.SetupVideo))
		{
			return false;
		}

		Logger.Log("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + response);

		return ValidateSetupVideoResponse(response);
	}

	protected bool SetupAudioTrack()
	{
		string command = BuildSetupAudioRequest();

		Logger.Log("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + command);

		string response = string.Empty;
		if (!SendAndReceive(command, out response, this.ResponseTimeout, RtspCommandType.SetupAudio))
		{
			return false;
		}

		Logger.Log("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + response);

		return ValidateSetupAudioResponse(response);
	}

	protected bool PlayStream()
	{
		string command = BuildPlayRequest();

		Logger.Log("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + command);

		string response = string.Empty;
		if (!SendAndReceive(command, out response, this.ResponseTimeout, RtspCommandType.Play))
		{
			return false;
		}

		Logger.Log("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + response);

		return ValidatePlayResponse(response);
	}


	/// <summary>
	/// Request (by invoking SendAndReceive) to TEARDOWN the RTSP session
	/// </summary>
	/// <returns>True if the response was accepted</returns>
	protected bool TeardownStream()
	{
		string command = BuildTeardownRequest();

		Logger.Log("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + command);

		string response = string.Empty;
		if (!SendAndReceive(command, out response, this.ResponseTimeout, RtspCommandType.Teardown))
		{
			return false;
		}

		Logger.Log("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + response);

		return ValidateTeardownResponse(response);
	}

	protected bool SendAndReceive(string request, out string response, int timeoutMilliseconds, RtspCommandType command)
	{
		// On a send failure the caller receives an empty string. On a receive failure the caller
		// receives the null that ReceiveResponse returned. Any exception is logged and turned into
		// false.
		response = string.Empty;


		try
		{
			if (!SendRequest(request, command))
			{
				Logger.Log("Неудача при посылке сообщения " + command.ToString() + " камере по протоколу RTSP.");
				return false;
			}

			// Read the response
			response = ReceiveResponse(timeoutMilliseconds, command);

			if (response == null)
			{
				Logger.Log("Неудача при приеме сообщения " + command.ToString() + " с камеры по протоколу RTSP.");
				return false;
			}
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
			return false;
		}

		return true;
	}


	protected abstract bool SendRequest(string request, RtspCommandType command);

	protected abstract string ReceiveResponse(int timeoutMilliseconds, RtspCommandType command);


	public static bool WriteRequest(NetworkStream stream, string request, RtspCommandType command)
	{
		try
		{
			// A null stream or an empty request returns false without writing anything. Otherwise
			// the request is sent as ASCII bytes in one Write call.
			if (stream == null || string.IsNullOrEmpty(request))
			{
				return false;
			}

			byte[] tmp = Encoding.ASCII.GetBytes(request);
			stream.Write(tmp, 0, tmp.Length);

			return true;
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + request);
			return false;
		}
	}

	public static string ReadRtspResponse(NetworkStream stream, byte[] dst, int timeoutMilliseconds,
		RtspCommandType command)
	{
		try
		{
			// TEARDOWN never reads from the stream; it returns null at once, just as a null stream
			// does.
			if (stream == null || command == RtspCommandType.Teardown)
			{
				return null;
			}

			byte[] src = new byte[100 * 1024];

			// PLAY reads one byte per call, so the loop can stop as soon as the searched pattern
			// is found, without taking bytes that come after it. Other commands read in 5120-byte
			// chunks.
			int readBuffSize = 1;
			if (command != RtspCommandType.Play)
			{
				readBuffSize = 1024*5;
			}

			int idx = -1;
			int i = 0;

			int ros = 0;
			while ((ros = stream.Read(src, i, readBuffSize)) > 0)
			{
				i += ros;
				// Doubles the buffer until the next Read of readBuffSize bytes fits. For example,
				// i = 102000 with 5120-byte reads and a 102400-byte buffer gives 107120 > 102400,
				// so the buffer grows to 204800.
				while (i + readBuffSize > src.Length)
				{
					Array.Resize(ref src, src.Length*2);
				}

				// Если подключаемся к TimeShit/Live потоку, то необходимо найти заголовок
				if (command == RtspCommandType.Play)
				{
					// The received range 0..i is searched for dst. Only a positive index ends the
					// loop, so a match at offset 0 does not stop reading.
					idx = ByteSearch.IndexOf2(src, dst, 0, i);
					if (idx > 0)
					{
						break;
					}
				}

				// Проверяем конец ответа
				if (!stream.DataAvailable)
				{
					ThreadHelper.Wait(timeoutMilliseconds);
					if (!stream.DataAvailable)
					{
						break;
					}
				}
			}

			// Converts only the i bytes actually received, not the whole buffer.
			return Encoding.ASCII.GetString(src, 0, i);
		}

		catch (Exception ex)
		{
			Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
			return null;
		}
	}

	/// <summary>
	/// Starts at 1. It is not changed here, so any numbering of requests is left to subclasses.
	/// </summary>
	protected int SequenceNumber = 1;
	/// <summary>
	/// The timeout in milliseconds that every request helper passes to ReceiveResponse.
	/// </summary>
	protected int ResponseTimeout = 200;
	/// <summary>
	/// CR LF CR LF, the empty line that ends the header block of an RTSP message.
	/// </summary>
	protected byte[] HeaderTerminator = new byte[] { 13, 10, 13, 10 }; // { '\r', '\n', '\r', '\n' };

	#endregion // Ask RTSP



}
