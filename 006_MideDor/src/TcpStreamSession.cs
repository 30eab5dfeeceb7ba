/*
 * Runs one TCP media session with a camera. Open connects, sends a PLAY request and requires a
 * full 512-byte reply. StartStreaming then hands the stream, token and a channel-specific header
 * prefix to a frame reader. BuildChunk parses each header into currentFrame, and FrameCallback
 * passes that frame with its payload to the callbacks whose media type matches. The stream type
 * selects channel 0 or 1, which is used both in the request and in the prefix.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor;
using Basic.Data;
using MideDor.DevCon.Surveon.Models.CAM_1320_3351_4311.Video;
using MideDor.DevCon.Surveon.Models.CAM_1320_3351_4311.Video.Core;
using System.IO;
using MideDor.DevCon.Surveon;
using MideDor.DevCon.Surveon.Detection;

public class TcpStreamSession
{
	protected byte ChannelNumber;
	protected string Host;
	protected int Port;
	protected NetworkCredential Credentials;
	protected TcpClient Client;
	protected NetworkStream Stream;
	protected List<MediaChannel2> channels;

	protected bool AudioEnabled;
	private MediaFrame currentFrame;
	protected bool UseIpv6;

	public TcpStreamSession(NetworkCredential credentials, string srv,
		int port, StreamTypes stype, bool mt, bool isIpv6)
	{
		Credentials = credentials;
		Port = port;
		Host = srv;
		AudioEnabled = mt;
		UseIpv6 = isIpv6;

		// Any other stream type leaves ChannelNumber at its default of 0, the same as Primary.
		if (stype == StreamTypes.Primary)
		{
			ChannelNumber = 0;
		}
		else if (stype == StreamTypes.Extra)
		{
			ChannelNumber = 1;
		}
	}

	public bool Open()
	{
		try
		{
			Client = CreateClient();
			Client.Connect(Host, Port);
			Stream = Client.GetStream();
			if (!SendPlayRequest())
				return false;

			return true;
		}
		catch (ThreadAbortException)
		{
			return false;
		}
		catch (ThreadInterruptedException)
		{
			return false;
		}
		catch (Exception ex)
		{
			ErrorLogger.LogError(ex, "6AC3E6F3-F5C8-4609-A4B1-05D91149A66A");
			return false;
		}
	}

	#region Disposable Conver

	public void Disconnect()
	{
		if (Client != null)
		{
			Client.Close();
			Client = null;
		}
	}
	#endregion

	public void StartStreaming(Action<ByteDataChunk, MediaFrame> videoCallback, Action<ByteDataChunk, MediaFrame> audioCallback,
		CancellationToken token)
	{
		channels = new List<MediaChannel2>();

		if (videoCallback != null)
			channels.Add(new MediaChannel2(SurveonMediaType.Video, videoCallback));

		// The audio channel is registered only when sound was enabled at construction and a
		// callback is supplied.
		if (AudioEnabled && audioCallback != null)
			channels.Add(new MediaChannel2(SurveonMediaType.Audio, audioCallback));

		// Set channel number in the header prefix.
		byte[] headerPrefix = new byte[MediaFrame.HeaderPrefix.Length];
		Buffer.BlockCopy(MediaFrame.HeaderPrefix, 0, headerPrefix, 0, headerPrefix.Length);
		headerPrefix[2] = ChannelNumber;

		// Cleared so that a frame from an earlier run is never passed to callbacks.
		currentFrame = null;
		FrameStreamReader2 pump =
			new FrameStreamReader2(Stream,
							BuildChunk,
							FrameCallback,
							MediaFrame.HeaderSize,
							headerPrefix);

		pump.ReadFrames(token);
	}

	private void FrameCallback(byte[] buffer, int end, int length, byte mediaType)
	{
		try
		{
			// end is the index just past the payload. With end 1040 and length 1000, the chunk
			// starts at 40. Every matching channel gets the same chunk, and exceptions are logged,
			// not rethrown.
			ByteDataChunk chunk = new ByteDataChunk { Buffer = buffer, BeginOffset = end - length, Length = length };
			foreach (MediaChannel2 channel in channels)
				if ((int)channel.MediaType == mediaType)
					channel.FrameCallback(chunk, currentFrame);
		}
		catch (Exception ex)
		{
			ErrorLogger.LogError(ex, "666CAD45-5622-4817-B682-08712D9CA4D4");
		}
	}

	/// <summary>
	/// Построить и вернуть блок данных в цельном виде.
	/// </summary>
	private BorderMatch BuildChunk(byte[] buffer, int offset, int count)
	{
		// Stored for FrameCallback, which passes the most recently built frame along with the
		// payload.
		currentFrame = new MediaFrame(buffer, offset);
		return new BorderMatch(currentFrame.Payload,
												MediaFrame.HeaderSize,
												currentFrame.PayloadLength,
												currentFrame.TotalLength,
												currentFrame.MediaTypeCode);
	}

	private bool SendPlayRequest()
	{
		try
		{
			// The channel number and the credentials go into a single plain-text request line.
			string request = string.Format("PLAY /video?ch={0} user={1} password={2}",
				ChannelNumber, Credentials.UserName, Credentials.Password);

			byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(request);
			Stream.Write(requestBytes, 0, requestBytes.Length);
			byte[] response = new byte[512];
			int bytesRead = 0;
			int read;
			// Reads until 512 bytes arrive or the peer ends the stream. If the peer closes after
			// 300 bytes, bytesRead is 300 and the request fails. The content of the reply is never
			// checked.
			while (bytesRead < response.Length && (read = Stream.Read(response, bytesRead, response.Length - bytesRead)) > 0)
				bytesRead += read;

			if (bytesRead != 512)
			{
				Logger.Log("18747B4F-A79F-4B7A-A4AD-557B3A466DC4");
				return false;
			}

			return true;
		}
		catch (Exception ex)
		{
			ErrorLogger.LogError(ex, "CA0CC0DE-7763-46A0-B61C-406A957EEC36");
			return false;
		}
	}

	private TcpClient CreateClient()
	{
		var client = SocketFactory.CreateClient(false, UseIpv6);
		return client;
	}
}
