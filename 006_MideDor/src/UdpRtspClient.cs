using System;
using System.Net;
using System.Net.Sockets;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;

/// <summary>
/// Base for RTSP clients that carry media over two UDP sockets, one for video and one for audio,
/// each created while building its SETUP request.
/// </summary>
public abstract class UdpRtspClient : RtspClient
{
	protected UdpClient videoClient;
	
	protected UdpClient audioClient;
	
	protected ThreadHelper videoReceiver;
	
	protected ThreadHelper audioReceiver;
	
	private object syncRoot = new object();
	
	public UdpRtspClient(string firmwareVersion, string manufacturer, NetworkStreamType streamType,
		string host, int port, string path, bool firstFlag, bool secondFlag) : 
			base(firmwareVersion, manufacturer, streamType, host, port, path, firstFlag, secondFlag)
	{
		this.videoReceiver = null;
		this.audioReceiver = null;
	}
	
	/// <summary>
	/// Stops receivers before closing their sockets. Any exception during cleanup yields false even
	/// when the base teardown succeeded.
	/// </summary>
	public override bool TryTeardown()
	{
		bool result = base.TryTeardown();
		try
		{
			if (this.videoReceiver != null)
			{
				this.videoReceiver.Stop();
				this.videoReceiver = null;
			}
			if (this.audioReceiver != null)
			{
				this.audioReceiver.Stop();
				this.audioReceiver = null;
			}
			if (this.videoClient != null)
			{
				this.videoClient.Close();
				this.videoClient = null;
			}
			if (this.audioClient != null)
			{
				this.audioClient.Close();
				this.audioClient = null;
			}
		}
		
		catch (Exception ex)
		{
			Logger.LogError2(ex, "");
			return false;
		}
		return result;
	}
	
	protected override string BuildSetupVideoRequest()
	{
		// Connecting a UdpClient binds it to a local port, which is then advertised to the camera
		// as client_port.
		this.videoClient = new UdpClient(base.Host, 10000);
		base.Session.VideoClientPort = (this.videoClient.Client.LocalEndPoint as IPEndPoint).Port;
		// The RTP/AVP transport pairs the RTP port with the next port for RTCP, so the second
		// client_port is local port plus one; local 50000 gives client_port=50000-50001.
		base.Session.VideoHeight = ((IPEndPoint)(this.videoClient.Client.LocalEndPoint)).Port + 1;
		string request = string.Format(
			"SETUP rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: Basic {4}\r\nTransport: RTP/AVP;unicast;client_port={5}-{6}\r\n\r\n",
			base.Host, PathHelper.Combine(this.Path, base.Session.Path), base.Session.PayloadVersion++, ClientInfo.UserAgent, Base64Helper.Encode(string.Format("{0}:{1}", base.UserName, base.Password)), base.Session.VideoClientPort, base.Session.VideoHeight);
		return request;
	}
	
	protected override string BuildSetupAudioRequest()
	{
		this.audioClient = new UdpClient(base.Host, 10000);
		// Same port-pair scheme as video, stored in the audio session fields.
		base.Session.GopLength = (this.audioClient.Client.LocalEndPoint as IPEndPoint).Port;
		base.Session.Quality = ((IPEndPoint)(this.audioClient.Client.LocalEndPoint)).Port + 1;
		string request = string.Format(
			"SETUP rtsp://{0}{1} RTSP/1.0\r\nCSeq: {2}\r\nUser-Agent: {3}\r\nAuthorization: Basic {4}\r\nTransport: RTP/AVP;unicast;client_port={5}-{6}\r\n\r\n",
			base.Host, PathHelper.Combine(this.Path, base.Session.Query), base.Session.PayloadVersion++, ClientInfo.UserAgent, Base64Helper.Encode(string.Format("{0}:{1}", base.UserName, base.Password)), base.Session.GopLength, base.Session.Quality);
		return request;
	}
}
