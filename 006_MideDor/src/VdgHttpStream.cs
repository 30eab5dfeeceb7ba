/*
 * Opens an HTTP GET to a device, then reads the response as a series of packets with 20-byte
 * headers and routes each payload to a handler chosen by its channel byte. Connect must succeed
 * before ReceiveData is called, because only OpenConnection sets the response stream that the
 * chunk reader consumes. ReceiveData builds the channel-to-handler table, then gives ParseHeader
 * and DispatchChunk to ChunkReader4 and runs its ReceiveData with the token. Disconnect aborts the
 * request.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections.Generic;
using Basic.Data;

public class VdgHttpStream
{
	protected HttpWebRequest httpRequest;
	protected HttpWebResponse httpResponse;
	protected Stream responseStream;

	protected string host;
	protected int port;
	protected string url;

	protected bool isNarrow;

	protected NetworkCredential credentials;

	/// <summary>
	/// Holds the stream type and the channel id lists. The constructor fills only PendingData, from
	/// the channelIds argument, and PendingData is the list used for video sinks.
	/// </summary>
	protected StreamState streamSettings;
	protected List<ChannelSink> channelSinks;

	public VdgHttpStream(NetworkCredential cred, string address, int port, string uri, bool isNarrow,
								 VdgStreamType streamType, byte[] channelIds)
	{
		credentials = cred;
		host = address;
		this.port = port;
		url = uri;
		this.isNarrow = isNarrow;

		streamSettings = new StreamState();
		streamSettings.StreamType = streamType;
		streamSettings.PendingData = channelIds;
	}


	/// <summary>
	/// подключение к устройству
	/// </summary>
	public virtual bool Connect()
	{
		if (!OpenConnection()) { return false; }
		return true;
	}

	/// <summary>
	/// закрытие соединения
	/// </summary>
	public virtual void Disconnect()
	{
		if (httpRequest != null)
		{
			try
			{
				// The catch lets Abort still run when the request refuses a timeout change because
				// it has already started.
				httpRequest.Timeout = 1;
				httpRequest.ReadWriteTimeout = 1;
			}
			catch (InvalidOperationException)
			{
			}

			httpRequest.Abort();
		}
	}

	/// <summary>
	/// основной цикл чтения данных по потоку 
	/// </summary>
	public virtual void ReceiveData(Action<ByteDataChunk> videoKaneHandler, Action<ByteDataChunk> audio1KaneHandler, Action<ByteDataChunk> audio2KaneHandler, Action<ByteDataChunk> audio3KaneHandler, CancellationToken cancelToken)
	{
		// The sink list is rebuilt on each call. A channel id that appears in several lists gets
		// one sink per list, and DispatchChunk calls every one of them.
		channelSinks = new List<ChannelSink>();

		foreach (byte chanelId in streamSettings.Scratch)
		{
			var socketData = new ChannelSink(audio2KaneHandler, chanelId);
			channelSinks.Add(socketData);
		}
		foreach (byte chanelId in streamSettings.EndMarker)
		{
			var socketData = new ChannelSink(audio3KaneHandler, chanelId);
			channelSinks.Add(socketData);
		}
		// Video sinks are built only for VideoAndAudio or VideoOnly. The ControlPrefix sinks below
		// are built only for VideoAndAudio or AudioOnly.
		if (streamSettings.StreamType == VdgStreamType.VideoAndAudio || streamSettings.StreamType == VdgStreamType.VideoOnly)
		{
			foreach (byte chanelId in streamSettings.PendingData)
			{
				var socketData = new ChannelSink(videoKaneHandler, chanelId);
				channelSinks.Add(socketData);
			}
		}

		if (streamSettings.StreamType == VdgStreamType.VideoAndAudio || streamSettings.StreamType == VdgStreamType.AudioOnly)
		{
			foreach (byte chanelId in streamSettings.ControlPrefix)
			{
				var socketData = new ChannelSink(audio1KaneHandler, chanelId);
				channelSinks.Add(socketData);
			}
		}

		// With no sinks at all, for example VideoOnly with an empty channelIds array and empty
		// other lists, nothing is read and an ApplicationException is thrown instead.
		if (channelSinks.Count > 0)
		{
			ChunkReader4 receiver = new ChunkReader4(responseStream, ParseHeader, DispatchChunk, VdgPacketHeader.HeaderSize, VdgPacketHeader.SignatureMarker);
			receiver.ReceiveData(cancelToken);
		}
		else
		{
			throw new ApplicationException("Не удалось запустить прием данных по Vdg");
		}
	}

	private ParsedChunk ParseHeader(ByteDataChunk buffer)
	{
		VdgPacketHeader packet = new VdgPacketHeader(buffer.Buffer, buffer.BeginOffset, buffer.Length);
		// Reports a header of HeaderSize bytes and a total of header plus payload, with the
		// channel byte as the routing index. For example, payloadLength 1000 gives 20 + 1000 =
		// 1020.
		ParsedChunk p = new ParsedChunk(packet.signature, VdgPacketHeader.HeaderSize, 0, packet.payloadLength, VdgPacketHeader.HeaderSize + packet.payloadLength, packet.channel);
		return p;
	}

	private void DispatchChunk(ByteDataChunk buffer, byte index)
	{

		// Every sink whose channel id equals the index gets the chunk, and packets on unlisted
		// channels reach no handler. The chunk passed on covers the Length bytes of the same array
		// that end at buffer.BeginOffset.
		foreach (var s in channelSinks)
		{
			if (s.channelId == index)
			{
				s.callback(new ByteDataChunk(buffer.Buffer, buffer.BeginOffset - buffer.Length, buffer.Length));
			}
		}
	}

	private bool OpenConnection()
	{
		try
		{
			// One 15000 ms value serves both the wait for the response and each read of the
			// stream.
			int timeout = 15000;

			httpRequest = (HttpWebRequest)WebRequest.Create(url);
			httpRequest.Method = "GET";
			httpRequest.UserAgent = ClientInfo.UserAgent;
			httpRequest.Timeout = timeout;
			httpRequest.ReadWriteTimeout = timeout;
			if (ClientInfo.IsProxyUse())
			{
				httpRequest.Proxy = null;
			}
			// Basic credentials are added as a ready-made Authorization header when either the
			// user name or the password is non-empty.
			if (!string.IsNullOrEmpty(credentials.UserName) || !string.IsNullOrEmpty(credentials.Password))
			{
				string authInfo = BasicAuthEncoder.EncodeBasic(credentials.UserName, credentials.Password);
				httpRequest.Headers.Add(HttpRequestHeader.Authorization, String.Format("Basic {0}", authInfo));
			}

			// Any failure here is logged and turned into false, including an HTTP error status or
			// a null credentials object, and responseStream is left as it was.
			httpResponse = (HttpWebResponse)httpRequest.GetResponse();
			responseStream = httpResponse.GetResponseStream();
			return true;
		}
		catch (Exception ex)
		{
			Logger.Log(string.Format("Неудачное установление соединения с камерой.\n{0}", ex.ToString()));
			return false;
		}
	}
}
