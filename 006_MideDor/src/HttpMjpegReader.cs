/*
 * Opens an HTTP GET to a camera stream URL and feeds the response body to a packet parser that
 * dispatches chunks by tag byte. Connect must succeed before StartReceiving, because
 * StartReceiving reads ResponseStream, which OpenStream sets. StartReceiving builds the route
 * table from the tag sets in SharedStreamState, then blocks inside PacketStreamParser.ReadPackets
 * with the caller's token. Disconnect aborts the request from outside to end the read.
 */
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Novus.Models.Video;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

public class HttpMjpegReader
{
	protected HttpWebRequest Request;

	protected HttpWebResponse Response;

	protected Stream ResponseStream;

	protected string HostAddress;

	protected int Port;

	protected string StreamUrl;

	protected bool IsNarrow;

	protected NetworkCredential Credentials;

	protected SharedStreamState Config;

	protected List<ChunkRoute> Routes;

	public HttpMjpegReader(NetworkCredential credentials, string hostAddress, int port, string streamUrl, bool isNarrow, VdgStreamType streamType, byte[] videoCodes)
	{
		Credentials = credentials;
		HostAddress = hostAddress;
		Port = port;
		StreamUrl = streamUrl;
		IsNarrow = isNarrow;
		Config = new SharedStreamState();
		Config.StreamType = streamType;
		// The given codes become the tag bytes routed to the frame receiver in StartReceiving.
		Config.ScratchBuffer = videoCodes;
	}

	public virtual bool Connect()
	{
		if (!OpenStream())
		{
			return false;
		}
		return true;
	}

	public virtual void Disconnect()
	{
		if (Request != null)
		{
			try
			{
				// Once the request has been sent, these setters can throw
				// InvalidOperationException. That exception is ignored so that Abort still runs.
				Request.Timeout = 1;
				Request.ReadWriteTimeout = 1;
			}
			catch (InvalidOperationException)
			{
			}
			Request.Abort();
		}
	}

	public virtual void StartReceiving(Action<byte[]> framereceiver, Action<byte[]> audioreceiver, Action<byte[]> videosarreceiver, Action<byte[]> mdareceiver, CancellationToken token)
	{
		Routes = new List<ChunkRoute>();
		// Padding and EndCode tags are always routed. Video and audio tags are added only when the
		// stream type asks for them.
		byte[] codes = Config.Padding;
		foreach (byte b in codes)
		{
			ChunkRoute item = new ChunkRoute(videosarreceiver, b);
			Routes.Add(item);
		}
		codes = Config.EndCode;
		foreach (byte b2 in codes)
		{
			ChunkRoute item2 = new ChunkRoute(mdareceiver, b2);
			Routes.Add(item2);
		}
		if (Config.StreamType == VdgStreamType.VideoAndAudio || Config.StreamType == VdgStreamType.VideoOnly)
		{
			codes = Config.ScratchBuffer;
			foreach (byte b3 in codes)
			{
				ChunkRoute item3 = new ChunkRoute(framereceiver, b3);
				Routes.Add(item3);
			}
		}
		if (Config.StreamType == VdgStreamType.VideoAndAudio || Config.StreamType == VdgStreamType.AudioOnly)
		{
			codes = Config.StartCode;
			foreach (byte b4 in codes)
			{
				ChunkRoute item4 = new ChunkRoute(audioreceiver, b4);
				Routes.Add(item4);
			}
		}
		// An empty table means no chunk could ever be delivered, so StartReceiving throws instead
		// of parsing.
		if (Routes.Count > 0)
		{
			PacketStreamParser parser = new PacketStreamParser(ResponseStream, Routes);
			parser.ReadPackets(token);
			return;
		}
		throw new ApplicationException("Не удалось запустить прием данных по Vdg");
	}

	private bool OpenStream()
	{
		try
		{
			// 15 seconds, used for both the response wait and each stream read.
			int timeout = 15000;
			Request = (HttpWebRequest)WebRequest.Create(StreamUrl);
			Request.Method = "GET";
			Request.UserAgent = ClientInfo.UserAgent;
			Request.Timeout = timeout;
			Request.ReadWriteTimeout = timeout;
			if (ClientInfo.IsProxyDisabled())
			{
				// Clearing Proxy bypasses the system default proxy.
				Request.Proxy = null;
			}
			// Basic credentials are sent up front when either the user name or the password is
			// non-empty, without waiting for a challenge.
			if (!string.IsNullOrEmpty(Credentials.UserName) || !string.IsNullOrEmpty(Credentials.Password))
			{
				string text = AuthenticationHelper.ComputeBasicAuthToken(Credentials.UserName, Credentials.Password);
				Request.Headers.Add(HttpRequestHeader.Authorization, $"Basic {text}");
			}
			Response = (HttpWebResponse)Request.GetResponse();
			ResponseStream = Response.GetResponseStream();
			return true;
		}
		catch (Exception ex)
		{
			// On failure, Request may still be set, so Disconnect can still abort it.
			Logger.Log($"Неудачное установление соединения с камерой.\n{ex.ToString()}");
			return false;
		}
	}
}
