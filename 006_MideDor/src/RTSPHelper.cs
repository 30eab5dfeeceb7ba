/*
 * Base class for an RTSP client that runs the session handshake over abstract transport and
 * protocol hooks. StartSession calls CanConnect, then DESCRIBE, then the SETUP requests chosen by
 * StreamType, then PLAY. StopSession sends TEARDOWN. Each step builds its request with a Build
 * method, sends it and reads the reply through SendAndReceive (which calls SendCommand and
 * ReceiveResponse), then passes the reply text to the matching Process method. The static
 * WriteRequest and ReadResponse write UTF-8 text to a NetworkStream and read it back. SessionState
 * is shared by every step and must be non-null before StreamType or any Send method is used.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MideDor.DevCon.Obdalix.Basic.RTP.Core;

/// <summary>
/// Pair of flags; Reset returns both to false, the same values a default instance holds.
/// </summary>
public struct ControlFlags
{
	public bool IsPending;
	public bool IsReady;

	public void Reset()
	{
		IsPending = false;
		IsReady = false;
	}
}

public abstract class RtspClientBase
{
	protected string Host;
	protected int Port;
	protected string Path;
	protected bool UseTcp;
	protected bool ExtraFlag;

	protected string UserName;
	protected string Password;
	protected AuthenticationType AuthType;

	protected RtspSession SessionState;
	public RtspSession Session { get { return SessionState; } }

	public RtspStreamType StreamType
	{
		get { return SessionState.RequestedStreamType; }
		set { SessionState.RequestedStreamType = value; }
	}

	/// <summary>
	/// Passed as the response delay to every SendAndReceive call; in ReadResponse it is how long
	/// ThreadHelper.Sleep waits for more data before the read ends.
	/// </summary>
	protected int Timeout = 200;
	/// <summary>
	/// CR LF CR LF, the blank line that ends an RTSP header block.
	/// </summary>
	protected byte[] HeaderEnd = new byte[] { 0x0D, 0x0A, 0x0D, 0x0A };

	public RtspClientBase(string userName, string password, RtspStreamType streamType, string host, int port, string path, bool useTcp, bool extraFlag)
	{
		UserName = userName;
		Password = password;
		Host = host;
		Port = port;
		Path = path;

		UseTcp = useTcp;
		ExtraFlag = extraFlag;
	}

	/// <summary>
	/// True when either the user name or the password is non-empty; false only when both are null
	/// or empty.
	/// </summary>
	public bool HasCredentials
	{
		get
		{
			if (string.IsNullOrEmpty(UserName) && string.IsNullOrEmpty(Password))
				return false;
			else
				return true;
		}
	}

	/// <summary>
	/// Start of the connection and the obtaining of the stream of video and/or audio.
	/// </summary>
	/// <param name="rtpVideoCallback">RTP Video Stream Callback (frames).</param>
	/// <param name="rtpMetadataCallback">RTP Metadata Stream Callback (frames).</param>
	/// <param name="rtpAudioCallback">RTP Audio Stream Callback (frames).</param>
	/// <param name="rtspMetadataCallback">RTSP Metadata Stream Callback (events).</param>
	public abstract void StartReceiving(Action<byte[], bool> rtpVideoCallback, Action<byte[], bool> rtpMetadataCallback, Action<byte[], bool> rtpAudioCallback, Action<byte[]> rtspMetadataCallback, CancellationToken cancellationToken);

	protected abstract bool SendCommand(string request, RtspCommandType rtpCommandType);
	protected abstract string ReceiveResponse(int responseDelay, RtspCommandType rtpCommandType);

	protected abstract bool CanConnect();
	protected abstract string BuildOptionsRequest();
	protected abstract bool ProcessOptionsResponse(string response);

	protected abstract string BuildDescribeRequest();
	protected abstract bool ProcessDescribeResponse(string response);

	protected abstract string BuildSetupVideoRequest();
	protected abstract bool ProcessSetupVideoResponse(string response);

	protected abstract string BuildSetupAudioRequest();
	protected abstract bool ProcessSetupAudioResponse(string response);

	protected abstract string BuildSetupMetadataRequest();
	protected abstract bool ProcessSetupMetadataResponse(string response);

	protected abstract string BuildPlayRequest();
	protected abstract bool ProcessPlayResponse(string response);

	protected abstract string BuildTeardownRequest();
	protected abstract bool ProcessTeardownResponse(string response);

	/// <summary>
	/// Returns false for a null stream or an empty request, without writing anything; any exception
	/// from Write is logged and also gives false.
	/// </summary>
	public static bool WriteRequest(NetworkStream stream, string request, RtspCommandType type)
	{
		try
		{
			if ((stream == null) || string.IsNullOrEmpty(request))
				return false;

			byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(request);
			stream.Write(requestBytes, 0, requestBytes.Length);

			return true;
		}
		catch (Exception ex)
		{
			Logger.LogException(ex, "Error When sending data to the RTSP: \n protocol" + request);
			return false;
		}
	}

	/// <summary>
	/// Returns null for Teardown without reading. Otherwise it reads until the stream stays quiet
	/// past one delay, a read returns 0, or, for Play only, cutOffMark is found. Exceptions are
	/// logged and give null.
	/// </summary>
	public static string ReadResponse(NetworkStream stream, byte[] cutOffMark, int reponseDelay, RtspCommandType type)
	{
		try
		{
			if ((stream == null) || (type == RtspCommandType.Teardown))
				return null;

			// Starts with a 100 KiB buffer, which grows as needed.
			byte[] buffer = new byte[1024 * 100];

			// For Play, each read takes one byte, so the loop can stop right after the cut-off
			// mark. Other commands read up to 5120 bytes per call.
			int cutOffMarkLength = 1;

			if (type != RtspCommandType.Play)
				cutOffMarkLength = 5120;

			int index = -1;
			int total = 0;
			int readBytes;

			while ((readBytes = stream.Read(buffer, total, cutOffMarkLength)) > 0)
			{
				total += readBytes;

				// Doubles the buffer until the next read of cutOffMarkLength bytes fits. For
				// example, with a 102400-byte buffer, total 100000 and chunk 5120, 105120 exceeds
				// 102400, so the buffer grows to 204800.
				while (total + cutOffMarkLength > buffer.Length)
					Array.Resize<byte>(ref buffer, buffer.Length * 2);

				if (type == RtspCommandType.Play)
				{
					index = RtspResponseParser.IndexOf(buffer, cutOffMark, 0, total);

					// Only a match past position 0 ends the read; a mark at the very start does
					// not.
					if (index > 0)
						break;
				}

				// The end of a reply is found by a quiet period, not by parsing a length. If
				// nothing is waiting, the loop sleeps once and stops if still nothing has arrived.
				if (!stream.DataAvailable)
				{
					ThreadHelper.Sleep(reponseDelay);

					if (!stream.DataAvailable)
						break;
				}
			}

			// Decodes every byte read so far; for Play this includes the cut-off mark and anything
			// before it.
			return System.Text.Encoding.UTF8.GetString(buffer, 0, total);
		}
		catch (Exception ex)
		{
			Logger.LogException(ex, "Error reading data from the Camera via the RTSP protocol when establishing a connection.");
			return null;
		}
	}

	/// <summary>
	/// Stops at the first failing step and returns false. OPTIONS is not sent here. A StreamType of
	/// None after DESCRIBE aborts before any SETUP.
	/// </summary>
	public virtual bool StartSession()
	{
		if (!CanConnect())
			return false;

		if (!SendDescribe())
			return false;

		if (StreamType == RtspStreamType.None)
			return false;

		// Video SETUP runs for every type that includes video, and it runs before audio and
		// metadata.
		if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.VideoOnly ||
			StreamType == RtspStreamType.VideoaAndAudioAndMetadata || StreamType == RtspStreamType.VideoAndMetadata)
		{
			if (!SendSetupVideo())
				return false;
		}

		// Audio SETUP runs for AudioOnly and for the two types that combine audio with video.
		if (StreamType == RtspStreamType.VideoAndAudio || StreamType == RtspStreamType.AudioOnly ||
			StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
		{
			if (!SendSetupAudio())
				return false;
		}

		// Metadata SETUP runs only for the two types that include metadata, and always after video
		// SETUP.
		if (StreamType == RtspStreamType.VideoAndMetadata || StreamType == RtspStreamType.VideoaAndAudioAndMetadata)
		{
			if (!SendSetupMetadata())
				return false;
		}

		if (!SendPlay())
			return false;

		return true;
	}

	/// <summary>
	/// Exceptions from the teardown exchange are logged and reported as false.
	/// </summary>
	public virtual bool StopSession()
	{
		try
		{
			return SendTeardown();
		}
		catch (Exception ex)
		{
			Logger.LogException(ex, "");
			return false;
		}
	}

	protected bool SendOptions()
	{
		string request = BuildOptionsRequest();
		string response = string.Empty;

		if (!SendAndReceive(request, out response, Timeout, RtspCommandType.Options))
			return false;

		return ProcessOptionsResponse(response);
	}

	protected bool SendDescribe()
	{
		bool result = false;
		string response = string.Empty;
		string request = string.Empty;

		// Keeps the query from the first '?' onward, '?' included. For example, "/live?ch=1" gives
		// "?ch=1". A '?' at index 0, or no '?', gives "".
		int queryIndex = Path.IndexOf("?");
		SessionState.QueryString = queryIndex > 0 ? Path.Substring(queryIndex) : "";

		request = BuildDescribeRequest();
		Logger.LogInfo("It begins the dispatch of Describe." + Environment.NewLine + "Request: " + request);

		if (!SendAndReceive(request, out response, Timeout, RtspCommandType.Describe))
			return false;

		Logger.LogInfo("Accepted the answer to the Describe request." + Environment.NewLine + "Answer: " + response);
		result = ProcessDescribeResponse(response);

		// When processing fails and an authentication type is set, DESCRIBE is rebuilt and sent
		// once more. The second result is final.
		if (!result && AuthType != AuthenticationType.None)
		{
			request = BuildDescribeRequest();
			Logger.LogInfo("It begins the dispatch of Describe." + Environment.NewLine + "Request: " + request);

			if (!SendAndReceive(request, out response, Timeout, RtspCommandType.Describe))
				return false;

			Logger.LogInfo("Accepted the answer to the Describe request." + Environment.NewLine + "Answer: " + response);
			result = ProcessDescribeResponse(response);
		}

		return result;
	}

	protected bool SendSetupVideo()
	{
		string request, response;

		if (!SessionState.HasControlUrl)
		{
			int queryIndex = Path.IndexOf("?");
			SessionState.ControlUrl = string.Format("rtsp://{0}:{1}{2}", Host, Port, queryIndex > 0 ? Path.Substring(0, queryIndex) : Path);
		}

		request = BuildSetupVideoRequest();
		Logger.LogInfo("The send of Setup Video begins." + Environment.NewLine + "Request: " + request);

		response = string.Empty;
		if (!SendAndReceive(request, out response, Timeout, RtspCommandType.SetupVideo))
			return false;

		Logger.LogInfo("Accepted the answer to the SETUP Video request." + Environment.NewLine + "Answer: " + response);
		return ProcessSetupVideoResponse(response);
	}

	protected bool SendSetupAudio()
	{
		string request = BuildSetupAudioRequest();
		Logger.LogInfo("The send of Setup Audio begins." + Environment.NewLine + "Request: " + request);

		string response = string.Empty;
		if (!SendAndReceive(request, out response, Timeout, RtspCommandType.SetupAudio))
			return false;

		Logger.LogInfo("Accepted the answer to the SETUP AUDIO request." + Environment.NewLine + "Answer: " + response);
		return ProcessSetupAudioResponse(response);
	}

	protected bool SendSetupMetadata()
	{
		string request = BuildSetupMetadataRequest();
		Logger.LogInfo("It begins the administration of Setup Metadata." + Environment.NewLine + "Request: " + request);

		string response = string.Empty;
		if (!SendAndReceive(request, out response, Timeout, RtspCommandType.SetupMetadata))
			return false;

		Logger.LogInfo("Accepted the answer to the request of Setup Metadata." + Environment.NewLine + "Answer: " + response);
		return ProcessSetupMetadataResponse(response);
	}

	protected bool SendPlay()
	{
		string request = BuildPlayRequest();
		Logger.LogInfo("Becoming PLAY starts." + Environment.NewLine + "Request: " + request);

		string response = string.Empty;
		if (!SendAndReceive(request, out response, Timeout, RtspCommandType.Play))
			return false;

		Logger.LogInfo("Accepted the answer to the Play request." + Environment.NewLine + "Answer: " + response);
		return ProcessPlayResponse(response);
	}

	protected bool SendTeardown()
	{
		string request = BuildTeardownRequest();
		Logger.LogInfo("Tearing Teardown begins." + Environment.NewLine + "Request: " + request);

		string response = string.Empty;
		if (!SendAndReceive(request, out response, Timeout, RtspCommandType.Teardown))
			return false;

		Logger.LogInfo("Accepted the answer to the Teardown request." + Environment.NewLine + "Answer: " + response);
		return ProcessTeardownResponse(response);
	}

	/// <summary>
	/// Returns false if sending fails, if ReceiveResponse returns null, or if either throws. On a
	/// null reply, response is left null rather than empty.
	/// </summary>
	protected bool SendAndReceive(string request, out string response, int responseDelay, RtspCommandType type)
	{
		response = string.Empty;

		try
		{
			if (!SendCommand(request, type))
			{
				Logger.LogInfo("Failure when sending a message " + type.ToString() + " Cameras according to the RTSP protocol.");
				return false;
			}

			if ((response = ReceiveResponse(responseDelay, type)) == null)
			{
				Logger.LogInfo("Failure when receiving a message " + type.ToString() + " From the camera via the RTSP protocol.");
				return false;
			}
		}
		catch (Exception ex)
		{
			Logger.LogException(ex, "Error with network interaction with the camera via the RTSP protocol.");
			return false;
		}

		return true;
	}
}
