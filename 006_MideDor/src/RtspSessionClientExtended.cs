using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;

/// <summary>
/// Same flow as RtspSessionClient but with RtspSessionParser7 as the session, and a single optional
/// configuration blob in place of two.
/// </summary>
public class RtspSessionClientExtended : UdpRtspClient
{
	public RtspSessionClientExtended(string firmwareVersion, string manufacturer, NetworkStreamType streamType,
		string host, int port, string path, bool firstFlag, bool isAuthenticated, bool secondFlag) : 
			base(firmwareVersion, manufacturer, streamType, host, port, path, firstFlag, secondFlag)
	{
		this.Session = new RtspSessionParser7();
		((RtspSessionParser7)this.Session).FirmwareVersion = firmwareVersion;
		((RtspSessionParser7)this.Session).Manufacturer = manufacturer;
		((RtspSessionParser7)this.Session).IsAuthenticated = isAuthenticated;
		((RtspSessionParser7)this.Session).TransportType = streamType;
	}
	
	protected override bool ParseDescribeResponse(string response)
	{
		if (!base.ParseDescribeResponse(response))
		{
			return false;
		}
		return ((RtspSessionParser7)this.Session).TryLogin(response, false);
	}
	
	protected override bool ParseSetupVideoResponse(string response)
	{
		if (!base.ParseSetupVideoResponse(response))
		{
			return false;
		}
		return ((RtspSessionParser7)this.Session).ProbeCapabilities(response, false);
	}
	
	protected override bool ParseSetupAudioResponse(string response)
	{
		if (!base.ParseSetupAudioResponse(response))
		{
			return false;
		}
		return ((RtspSessionParser7)this.Session).OpenControlChannel(response, false);
	}
	
	public override void StartStreaming(Action<byte[], bool> onVideoFrame, Action<byte[], bool> onAudioFrame, Action<byte[], bool> onMetadataFrame,
		Action<byte[]> onRawPacket, CancellationToken cancellationToken)
	{
		List<PendingFrame> pendingFrames = new List<PendingFrame>();
		if (((RtspSessionParser7)this.Session).FallbackTransportType == NetworkStreamType.VideoAndAudio || ((RtspSessionParser7)this.Session).FallbackTransportType == NetworkStreamType.VideoOnly)
		{
			// Video is added first so index-based selection below holds: for VideoAndAudio index 0
			// is video, index 1 is audio.
			PendingFrame videoFrame = new PendingFrame(0, 1, ((RtspSessionParser7)this.Session).PayloadTypeVideo, null, false, onVideoFrame, onRawPacket);
			pendingFrames.Add(videoFrame);
			// The configuration is forwarded only when present and longer than 4 bytes; null or 4
			// bytes or fewer sends nothing.
			if (((RtspSessionParser7)this.Session).ConfigData != null && ((RtspSessionParser7)this.Session).ConfigData.Length > 4)
			{
				onVideoFrame(((RtspSessionParser7)this.Session).ConfigData, true);
			}
		}
		if (((RtspSessionParser7)this.Session).FallbackTransportType == NetworkStreamType.VideoAndAudio || ((RtspSessionParser7)this.Session).FallbackTransportType == NetworkStreamType.AudioOnly)
		{
			PendingFrame audioFrame = new PendingFrame(0, 1, ((RtspSessionParser7)this.Session).PayloadTypeAudio, null, false, onAudioFrame, onRawPacket);
			pendingFrames.Add(audioFrame);
		}
		// An empty list means FallbackTransportType matched no handled value, which ends in the
		// exception below.
		if (pendingFrames.Count > 0)
		{
			if (((RtspSessionParser7)this.Session).FallbackTransportType == NetworkStreamType.VideoAndAudio)
			{
				// Both sockets are connected and receivers built before either thread starts.
				this.videoReceiver = this.StartVideoReceiver(pendingFrames[0]);
				this.audioReceiver = this.StartAudioReceiver(pendingFrames[1]);
				this.videoReceiver.Start(-1);
				this.audioReceiver.Start(-1);
				return;
			}
			
			else if (((RtspSessionParser7)this.Session).FallbackTransportType == NetworkStreamType.VideoOnly)
			{
				this.videoReceiver = this.StartVideoReceiver(pendingFrames[0]);
				this.videoReceiver.Start(-1);
				return;
			}
			
			else if (((RtspSessionParser7)this.Session).FallbackTransportType == NetworkStreamType.AudioOnly)
			{
				this.audioReceiver = this.StartAudioReceiver(pendingFrames[0]);
				this.audioReceiver.Start(-1);
				return;
			}
			
		}
		
		else
		{
			throw new ApplicationException("Не удалось запустить прием данных по RTSP");
		}
	}
	
	private ThreadHelper StartAudioReceiver(object state)
	{
		PendingFrame frame = (PendingFrame)state;
		// Receives give up after 15 seconds without data.
		this.audioClient.Client.ReceiveTimeout = 15000;
		// Binds the audio socket to the camera host and the port from ChannelIndex, so datagrams
		// from other sources are dropped.
		this.audioClient.Connect(base.Host, ((RtspSessionParser7)this.Session).ChannelIndex);
		UdpFrameReceiver receiver = new UdpFrameReceiver(this.audioClient, frame);
		return receiver.StartReceiving();
	}
	
	private ThreadHelper StartVideoReceiver(object state)
	{
		PendingFrame frame = (PendingFrame)state;
		this.videoClient.Client.ReceiveTimeout = 15000;
		// The remote video port comes from FrameRate on the session.
		this.videoClient.Connect(base.Host, ((RtspSessionParser7)this.Session).FrameRate);
		UdpFrameReceiver receiver = new UdpFrameReceiver(this.videoClient, frame);
		return receiver.StartReceiving();
	}
}
