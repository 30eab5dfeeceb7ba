/*
 * Drives an RTSP session for a camera through DESCRIBE, SETUP, PLAY and TEARDOWN, leaving
 * transport, request text and response parsing to subclasses. Connect runs the steps in a fixed
 * order and stops at the first failure. Each Send* step builds its request, passes it through
 * SendAndReceive to the abstract SendRequest and ReceiveResponse, logs both sides and hands the
 * reply to the matching Parse* method. The static SendCommand and ReadResponse offer stream-level
 * writing and reading that subclasses can use for that transport. StreamType is held in
 * StreamConfigValue, so that object is shared state between the base class and its subclasses.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MideDor.DevCon.Trendnet.Basic.RTP.Core;

public abstract class RtspSessionBase
{
	static RtspSessionBase()
	{
	}

	protected int MaxRetries = 1;		//кол-во сообщений
	/// <summary>
	/// Passed as the timeout to ReceiveResponse by every Send* step.
	/// </summary>
	protected int ReadTimeoutMs = 200;	//таймаут соединения
	/// <summary>
	/// The CR LF CR LF sequence that ends an RTSP header block.
	/// </summary>
	protected byte[] HeaderTerminator = new byte[] {0x0d, 0x0a, 0x0d, 0x0a};

	//основные параметры и настроки
	protected string Host;
	protected int Port;
	protected string UserName;
	/// <summary>
	/// Reads and writes StreamConfigValue.SecondaryStreamType, so StreamConfigValue must be set
	/// before this property or Connect is used.
	/// </summary>
	public RtspStreamType StreamType
	{
		get { return StreamConfigValue.SecondaryStreamType; }
		set { StreamConfigValue.SecondaryStreamType = value; }
	}
	protected bool UseTcpTransport;
	protected bool KeepAlive;
	protected string VideoControlUrl;
	protected string AudioControlUrl;

	protected StreamSessionBase StreamConfigValue;

	/// <summary>
	/// False only when both VideoControlUrl and AudioControlUrl are null or empty.
	/// </summary>
	public bool HasAnySource
	{
		get
		{
			//если нет ни имени ни пароля
			if (string.IsNullOrEmpty(VideoControlUrl) && string.IsNullOrEmpty(AudioControlUrl))
			{ return false; } return true;
		}
	}
	/// <summary>
	/// Only stores the arguments; nothing is sent or opened here.
	/// </summary>
	public RtspSessionBase(string username, string password, RtspStreamType rtspStreamType, string IPV4Address,
		Int32 portNumber, string sessionNumber, bool v3Mode, bool FSLastPacketFix)
	{
		VideoControlUrl = username;
		AudioControlUrl = password;
		Host = IPV4Address;
		Port = portNumber;
		UserName = sessionNumber;
		UseTcpTransport = v3Mode;
		KeepAlive = FSLastPacketFix;
	}

	public abstract void StartStreaming(Action<byte[], bool> onVideo, Action<byte[], bool> onAudio, CancellationToken cancellationToken);

	/// <summary>
	/// Returns true only if every step succeeds; any failing step returns false at once, and later
	/// requests are not sent.
	/// </summary>
	public virtual bool Connect()
	{
		if (!IsTransportReady())
		{
			return false;
		}
		if (!SendDescribe())			//DESCRIBE
		{
			return false;
		}
		// StreamType is read after DESCRIBE, so the value present once ParseDescribeResponse has
		// run decides which SETUP requests follow; VideoAndAudio sends both.
		if (StreamType == RtspStreamType.None)
		{
			return false;
		}
		if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.VideoOnly)
		{
			if (!SendSetupVideo())		//SETUP VIDEO
			{
				return false;
			}
		}
		if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.AudioOnly)
		{
			if (!SendSetupAudio())			//SETUP AUDIO
			{
				return false;
			}
		}
		if (!SendPlay())			//PLAY
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Any exception from TEARDOWN is logged and turned into false, so callers need no try block.
	/// </summary>
	public virtual bool Disconnect()
	{
		try
		{
			return SendTeardown();			//TEARDOWN
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, string.Empty);
			return false;
		}
	}

	//вспомогательные методы запросов к камере
	protected bool SendAndReceive(string request, out string response, int timeout, RtspCommandType commandType)
	{
		// Set first so the out value is defined on every path; if ReceiveResponse returns null,
		// response is left null.
		response = string.Empty;

		try
		{
			if (!SendRequest(request, commandType))
			{
				Logger.Log("Неудача при посылке сообщения " + commandType.ToString() + " камере по протоколу RTSP.");
				return false;
			}

			//приём ответа от камеры
			if ((response = ReceiveResponse(timeout, commandType)) == null)
			{
				Logger.Log("Неудача при приеме сообщения " + commandType.ToString() + " с камеры по протоколу RTSP.");
				return false;
			}
		}
		catch (Exception exRes)
		{
			Logger.LogError2(exRes, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
			return false;
		}
		return true;
	}

	//отправляет любой запрос к камере
	public static bool SendCommand(NetworkStream stream, string requestStr, RtspCommandType commandType)
	{
		try
		{
			// A null stream or an empty request returns false without writing anything.
			if (stream == null || string.IsNullOrEmpty(requestStr))
			{
				return false;
			}
			// Encoding.ASCII replaces any character outside ASCII with '?'.
			var byteRequestStr = Encoding.ASCII.GetBytes(requestStr);
			stream.Write(byteRequestStr, 0, byteRequestStr.Length);
			return true;
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "Ошибка при посылке данных камере по протоколу RTSP: \n" + requestStr);
			return false;
		}
	}

	//принимает ответ камеры по протоколу RTSP
	public static string ReadResponse(NetworkStream stream, byte[] buffer, int length, RtspCommandType commandType)
	{
		try
		{
			// TEARDOWN never reads a reply here, so it always yields null.
			if (stream == null || commandType == RtspCommandType.Teardown)
			{
				return null;
			}

			var byteResponse = new byte[1024 * 100];

			// PLAY reads one byte at a time, so the loop can stop right after the searched bytes
			// and later bytes stay unread on the stream; other commands read up to 5120 bytes per
			// call.
			var bytesRequired = 1; //Used to poll for this amount on the stream
			if (commandType != RtspCommandType.Play)
			{
				bytesRequired = 5 * 1024;
			}

			var doneFirst = -1;
			var stringRtpBase = 0;
			int read;

			while ((read = stream.Read(byteResponse, stringRtpBase, bytesRequired)) > 0)
			{
				stringRtpBase += read;

				// Doubling keeps room for the next read: after 20 reads of 5120 bytes (102400),
				// 102400 + 5120 exceeds 102400, so the array grows to 204800.
				while (stringRtpBase + bytesRequired > byteResponse.Length)
				{
					System.Array.Resize(ref byteResponse, byteResponse.Length*2);
				}

				if (commandType == RtspCommandType.Play)
				{
					// For PLAY, reading ends once ByteSearch.IndexOf2 reports a position above
					// zero for the given bytes within what has been read.
					doneFirst = ByteSearch.IndexOf2(byteResponse, buffer, 0, stringRtpBase);
					if (doneFirst > 0)
					{
						break;
					}
				}

				// When nothing is waiting, the stream is checked once more after
				// ThreadHelper.Wait(length); if still empty, the reply is taken as complete.
				if (!stream.DataAvailable)
				{
					ThreadHelper.Wait(length);
					if (!stream.DataAvailable)
					{
						break;
					}
				}
			}
			// If the first Read returns 0, this gives an empty string, not null.
			return Encoding.ASCII.GetString(byteResponse, 0, stringRtpBase);
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
			return null;
		}
	}

	//вспомогательные виртуальные методы для установления соединения
	protected abstract bool SendRequest(string requestStr, RtspCommandType commandType);
	protected abstract string ReceiveResponse(int timeout, RtspCommandType commandType);
	protected abstract bool IsTransportReady();

	//унаследованные свойства
	public StreamSessionBase StreamConfig
	{
		get { return StreamConfigValue; }
	}

	//RTSP-сообщения
	protected abstract string BuildDescribeRequest();
	protected abstract string BuildSetupVideoRequest();
	protected abstract string BuildSetupAudioRequest();
	protected abstract string BuildPlayRequest();
	protected abstract string BuildTeardownRequest();

	//метод обработки ответа DESCRIBE
	protected abstract bool ParseDescribeResponse(string response);
	/// <summary>
	/// Each Send* step returns false without parsing when sending or receiving fails; otherwise its
	/// result is the Parse* result.
	/// </summary>
	protected bool SendDescribe()
	{
		var request = BuildDescribeRequest();
		Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + request);
		var response = string.Empty;
		if (!SendAndReceive(request, out response, ReadTimeoutMs, RtspCommandType.Describe))
		{
			return false;
		}

		Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);

		return ParseDescribeResponse(response);
	}
	//метод обработки ответа SETUP VIDEO
	protected abstract bool ParseSetupVideoResponse(string response);
	protected bool SendSetupVideo()
	{
		var request = BuildSetupVideoRequest();
		Logger.Log("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + request);
		var response = string.Empty;
		if (!SendAndReceive(request, out response, ReadTimeoutMs, RtspCommandType.SetupVideo))
		{
			return false;
		}

		Logger.Log("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + response);

		return ParseSetupVideoResponse(response);
	}
	//метод обработки ответа SETUP AUDIO
	protected abstract bool ParseSetupAudioResponse(string response);
	protected bool SendSetupAudio()
	{
		var request = BuildSetupAudioRequest();
		Logger.Log("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + request);
		var response = string.Empty;
		if (!SendAndReceive(request, out response, ReadTimeoutMs, RtspCommandType.SetupAudio))
		{
			return false;
		}

		Logger.Log("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + response);

		return ParseSetupAudioResponse(response);
	}
	//метод обработки ответа PLAY
	protected abstract bool ParsePlayResponse(string response);
	/// <summary>
	/// The PLAY reply goes through the same path, read with ReadTimeoutMs.
	/// </summary>
	protected bool SendPlay()
	{
		var request = BuildPlayRequest();
		Logger.Log("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + request);
		var response = string.Empty;
		if (!SendAndReceive(request, out response, ReadTimeoutMs, RtspCommandType.Play))
		{
			return false;
		}

		Logger.Log("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + response);

		return ParsePlayResponse(response);
	}
	//метод обработки ответа TEARDOWN
	protected abstract bool ParseTeardownResponse(string response);
	/// <summary>
	/// Its result depends on ReceiveResponse returning non-null for Teardown.
	/// </summary>
	protected bool SendTeardown()
	{
		var request = BuildTeardownRequest();
		Logger.Log("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + request);
		var response = string.Empty;
		if (!SendAndReceive(request, out response, ReadTimeoutMs, RtspCommandType.Teardown))
		{
			return false;
		}

		Logger.Log("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + response);

		return ParseTeardownResponse(response);
	}
}
