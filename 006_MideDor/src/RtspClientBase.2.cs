/*
 * Runs the RTSP handshake with a camera. StartSession connects, sends DESCRIBE, sends a SETUP for
 * each track the stream type includes, then sends PLAY, and stops at the first step that fails.
 * Subclasses supply the transport (ConnectToCamera, SendRequest, ReceiveResponse) and the text and
 * parsing of each request. This class only orders the steps and logs every request and reply.
 * Every exchange goes through SendAndReceive, and Session holds the shared state (query string,
 * location, stream type), so a subclass must assign Session before StartSession or StreamType is
 * used. The static WriteRequest and ReadResponse give subclasses a UTF-8 send and a bounded read
 * over a NetworkStream.
 */
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public abstract class RtspClientBase
{
	protected string Host = null;
	protected int Port = 0;
	protected string Path = null;
	protected bool UseTcp = false;
	protected bool UseBasicAuth = false;
	protected string UserName = null;
	protected string Password = null;
	/// <summary>
	/// SendDescribe reads this after a failed DESCRIBE, and any value other than None allows
	/// exactly one retry.
	/// </summary>
	protected AuthenticationType AuthenticationMode = AuthenticationType.None;
	protected CameraStreamBase5 Session;
	/// <summary>
	/// Used as the wait time for every exchange that this class starts.
	/// </summary>
	protected int TimeoutMilliseconds = 1000;
	/// <summary>
	/// CR LF CR LF is the blank line that ends an RTSP header block, so it suits ReadResponse as
	/// the terminator.
	/// </summary>
	protected byte[] HeaderTerminator = new byte[] { 13, 10, 13, 10 };

	public RtspClientBase(string userName, string password, NetworkStreamType streamType, string host, int port, string camSuffix, bool useTcp, bool useBasicAuth)
	{
		UserName = userName;
		Password = password;
		Host = host;
		Port = port;
		Path = camSuffix;
		UseTcp = useTcp;
		UseBasicAuth = useBasicAuth;
	}


	public bool HasCredentials
	{
		get
		{
			// Returns false only when both the user name and the password are null or empty.
			// Either one alone counts as having credentials.
			if (string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password))
				return false;
			return true;
		}
	}

	public abstract void StartStreaming(Action<byte[], bool> onVideo, Action<byte[], bool> onAudio, Action<byte[], bool> onMetadata, Action<byte[]> onData, CancellationToken cancellationToken);


	public virtual bool StartSession()
	{
		if (!ConnectToCamera())
			return false;

		if (!SendDescribe())
			return false;

		// This is checked after DESCRIBE, so whatever the description parsing leaves in
		// Session.FallbackTransportType decides which tracks get a SETUP.
		if (StreamType == NetworkStreamType.None)
			return false;

		// Setup order is video, then audio, then metadata. Each is sent only when the stream type
		// names that track, and a failure skips the later SETUPs and PLAY.
		if (StreamType == NetworkStreamType.VideoAndAudio ||
			StreamType == NetworkStreamType.VideoOnly ||
			StreamType == NetworkStreamType.VideoaAndAudioAndMetadata ||
			StreamType == NetworkStreamType.VideoAndMetadata)
		{
			if (!SetupVideo())
				return false;
		}

		if (StreamType == NetworkStreamType.VideoAndAudio ||
			StreamType == NetworkStreamType.AudioOnly ||
			StreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
		{
			if (!SetupAudio())
				return false;
		}

		if (StreamType == NetworkStreamType.VideoAndMetadata ||
			StreamType == NetworkStreamType.VideoaAndAudioAndMetadata)
		{
			if (!SetupMetadata())
				return false;
		}

		if (!Play())
			return false;

		return true;
	}

	public virtual bool TryTeardown()
	{
		try
		{
			// Any exception from building, sending or parsing TEARDOWN is logged and becomes
			// false, so callers can tear down without a try block.
			return Teardown();
		}
		catch (Exception ex)
		{
			Logger.LogError2(ex, string.Empty);
			return false;
		}
	}

	protected bool SendOptions()
	{
		string cmd = BuildOptionsRequest();
		Logger.Log("Начинается отправление OPTIONS." + Environment.NewLine + "Запрос: " + cmd);
		string response = string.Empty;
		if (!SendAndReceive(cmd, out response, TimeoutMilliseconds, RtspCommandType.Options))
			return false;
		Logger.Log("Принят ответ на запрос OPTIONS." + Environment.NewLine + "Ответ: " + response);
		return IsOptionsResponseValid(response);
	}

	protected bool SendDescribe()
	{
		bool success = false;
		string cmd = string.Empty;
		string response = string.Empty;

		// The query part is kept from the '?' onward. For example, Path "/live?ch=1" gives
		// QueryString "?ch=1". A '?' at index 0, or no '?', gives "".
		int suffixSlash = Path.IndexOf("?");
		Session.QueryString = (suffixSlash > 0) ? Path.Substring(suffixSlash) : "";

		cmd = BuildDescribeRequest();

		Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + cmd);
		if (!SendAndReceive(cmd, out response, TimeoutMilliseconds, RtspCommandType.Describe))
			return false;
		Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);
		success = ParseDescribeResponse(response);

		// The second DESCRIBE is sent only when the first reply did not parse and an
		// authentication mode is now set. BuildDescribeRequest is called again so the new request
		// can reflect that mode, and no further retry follows.
		if (!success && AuthenticationMode != AuthenticationType.None)
		{
			cmd = BuildDescribeRequest();

			Logger.Log("Начинается отправление DESCRIBE." + Environment.NewLine + "Запрос: " + cmd);
			if (!SendAndReceive(cmd, out response, TimeoutMilliseconds, RtspCommandType.Describe))
				return false;
			Logger.Log("Принят ответ на запрос DESCRIBE." + Environment.NewLine + "Ответ: " + response);
			success = ParseDescribeResponse(response);
		}

		return success;
	}

	protected bool SetupVideo()
	{
		if (!Session.IsLocationSet)
		{
			int suffixSlash = Path.IndexOf("?");
			Session.Location = string.Format("rtsp://{0}:{1}{2}", Host, Port, (suffixSlash > 0) ? Path.Substring(0, suffixSlash) : Path);
		}

		string cmd = BuildSetupVideoRequest();

		Logger.Log("Начинается отправление SETUP VIDEO." + Environment.NewLine + "Запрос: " + cmd);
		string response = string.Empty;
		if (!SendAndReceive(cmd, out response, TimeoutMilliseconds, RtspCommandType.SetupVideo))
			return false;
		Logger.Log("Принят ответ на запрос SETUP VIDEO." + Environment.NewLine + "Ответ: " + response);
		return ParseSetupVideoResponse(response);
	}

	protected bool SetupAudio()
	{
		string cmd = BuildSetupAudioRequest();

		Logger.Log("Начинается отправление SETUP AUDIO." + Environment.NewLine + "Запрос: " + cmd);
		string response = string.Empty;
		if (!SendAndReceive(cmd, out response, TimeoutMilliseconds, RtspCommandType.SetupAudio))
			return false;
		Logger.Log("Принят ответ на запрос SETUP AUDIO." + Environment.NewLine + "Ответ: " + response);
		return ParseSetupAudioResponse(response);
	}

	protected bool SetupMetadata()
	{
		string cmd = BuildSetupMetadataRequest();

		Logger.Log("Начинается отправление SETUP METADATA." + Environment.NewLine + "Запрос: " + cmd);
		string response = string.Empty;
		if (!SendAndReceive(cmd, out response, TimeoutMilliseconds, RtspCommandType.SetupMetadata))
			return false;
		Logger.Log("Принят ответ на запрос SETUP METADATA." + Environment.NewLine + "Ответ: " + response);
		return ParseSetupMetadataResponse(response);
	}

	protected bool Play()
	{
		string cmd = BuildPlayRequest();

		Logger.Log("Начинается отправление PLAY." + Environment.NewLine + "Запрос: " + cmd);
		string response = string.Empty;
		if (!SendAndReceive(cmd, out response, TimeoutMilliseconds, RtspCommandType.Play))
			return false;
		Logger.Log("Принят ответ на запрос PLAY." + Environment.NewLine + "Ответ: " + response);
		return ParsePlayResponse(response);
	}

	protected bool Teardown()
	{
		string cmd = BuildTeardownRequest();

		Logger.Log("Начинается отправление TEARDOWN." + Environment.NewLine + "Запрос: " + cmd);
		string response = string.Empty;
		if (!SendAndReceive(cmd, out response, TimeoutMilliseconds, RtspCommandType.Teardown))
			return false;
		Logger.Log("Принят ответ на запрос TEARDOWN." + Environment.NewLine + "Ответ: " + response);
		return ParseTeardownResponse(response);
	}

	protected abstract bool SendRequest(string request, RtspCommandType command);
	protected abstract string ReceiveResponse(int timeout, RtspCommandType command);

	/// <summary>
	/// Sends a request and waits for its reply. Returns false if the send fails, if the reply is
	/// null or empty, or if either step throws.
	/// </summary>
	protected bool SendAndReceive(string request, out string response, int timeout, RtspCommandType command)
	{
		// Setting the response first means the out value is defined on every path, including the
		// early returns and the catch.
		response = string.Empty;
		try
		{
			if (!SendRequest(request, command))
			{
				Logger.Log("Неудача при посылке сообщения " + command.ToString() + " камере по протоколу RTSP.");
				return false;
			}

			if (string.IsNullOrEmpty(response = ReceiveResponse(timeout, command)))
			{
				Logger.Log("Неудача при приеме сообщения " + command.ToString() + " с камеры по протоколу RTSP.");
				return false;
			}
		}
		catch (Exception e)
		{
			Logger.LogError2(e, "Ошибка при сетевом взаимодействии с камерой по протоколу RTSP.");
			return false;
		}

		return true;
	}

	protected abstract bool ConnectToCamera();
	protected abstract string BuildOptionsRequest();
	protected abstract bool IsOptionsResponseValid(string response);
	protected abstract string BuildDescribeRequest();
	protected abstract bool ParseDescribeResponse(string response);
	protected abstract string BuildSetupVideoRequest();
	protected abstract bool ParseSetupVideoResponse(string response);
	protected abstract string BuildSetupAudioRequest();
	protected abstract bool ParseSetupAudioResponse(string response);
	protected abstract string BuildSetupMetadataRequest();
	protected abstract bool ParseSetupMetadataResponse(string response);
	protected abstract string BuildPlayRequest();
	protected abstract bool ParsePlayResponse(string response);
	protected abstract string BuildTeardownRequest();
	protected abstract bool ParseTeardownResponse(string response);

	/// <summary>
	/// Encodes the request as UTF-8 and writes it in one call. A null stream or an empty request
	/// returns false without writing, and an exception is logged together with the request text.
	/// </summary>
	public static bool WriteRequest(NetworkStream stream, string request, RtspCommandType command)
	{
		try
		{
			if (stream == null || string.IsNullOrEmpty(request))
				return false;

			byte[] data = Encoding.UTF8.GetBytes(request);
			stream.Write(data, 0, data.Length);

			return true;
		}
		catch (Exception e)
		{
			Logger.LogError2(e, "Ошибка при посылке данных камере по протоколу RTSP: \n" + request);
			return false;
		}
	}

	public static string ReadResponse(NetworkStream stream, byte[] terminator, int waitMilliseconds, RtspCommandType command)
	{
		try
		{
			// TEARDOWN returns null at once without reading anything.
			if (stream == null || command == RtspCommandType.Teardown)
				return null;

			// The buffer starts at 100 KB and only grows.
			byte[] data = new byte[1024 * 100];
			// PLAY reads one byte at a time so the loop can stop right at the header terminator.
			// Other commands read in 5 KB chunks.
			int readStep = 1;
			if (command != RtspCommandType.Play)
				readStep = 1024 * 5;
			int dataFoundAt = -1;
			int readTotal = 0;
			int rd = 0;
			while ((rd = stream.Read(data, readTotal, readStep)) > 0)
			{
				readTotal += rd;
				// The buffer doubles until one more full readStep fits, so the next Read never
				// asks for space past its end. For example, 100 KB read in 5 KB steps gives 102400
				// + 5120 > 102400, and the buffer becomes 204800 bytes.
				while (readTotal + readStep > data.Length)
				{
					Array.Resize<byte>(ref data, data.Length * 2);
				}
				if (command == RtspCommandType.Play)
				{
					// Only PLAY replies are scanned for the terminator. The search covers just the
					// bytes read so far, and a match at index 0 does not end the loop.
					dataFoundAt = ByteSearch.IndexOf2(data, terminator, 0, readTotal);
					if (dataFoundAt > 0)
						break;
				}
				// Worst situation - if new write operation was not performed after speed threshold, better to leave.
				if (!stream.DataAvailable)
				{
					// The stream gets one grace wait. If nothing has arrived after it, the reply
					// is treated as complete, so a reply ends when data pauses for
					// waitMilliseconds.
					ThreadHelper.Wait(waitMilliseconds);
					if (!stream.DataAvailable)
						break;
				}
			}
			// All bytes read are decoded as UTF-8, including any that follow the terminator in a
			// chunked read.
			return Encoding.UTF8.GetString(data, 0, readTotal);
		}
		catch (Exception e)
		{
			Logger.LogError2(e, "Ошибка при чтении данных с камеры по протоколу RTSP при установлении соединения.");
			// On an exception the caller gets null, which SendAndReceive treats as a failed
			// receive.
			return null;
		}
	}

	public CameraStreamBase5 ActiveSession
	{
		get
		{
			return Session;
		}
	}

	/// <summary>
	/// StreamType passes straight through to Session.FallbackTransportType, so reading or setting
	/// it needs Session to be non-null.
	/// </summary>
	public NetworkStreamType StreamType
	{
		get { return Session.FallbackTransportType; }
		set { Session.FallbackTransportType = value; }
	}
}
