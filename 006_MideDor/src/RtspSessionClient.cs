using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MideDor.DevCon.SimpleIP.Basic.RTP.Core;

/// <summary>
/// Client whose session state and response checks come from RtspResponseParser8; each Parse
/// override runs the base check first and only then the parser-specific step.
/// </summary>
public class RtspSessionClient : UdpRtspClient
{
	public RtspSessionClient(string firmwareVersion, string manufacturer, NetworkStreamType streamType,
		string host, int port, string path, bool firstFlag, bool isAuthenticated, bool secondFlag) : 
			base(firmwareVersion, manufacturer, streamType, host, port, path, firstFlag, secondFlag)
	{
		this.Session = new RtspResponseParser8();
		((RtspResponseParser8)this.Session).FirmwareVersion = firmwareVersion;
		((RtspResponseParser8)this.Session).Manufacturer = manufacturer;
		((RtspResponseParser8)this.Session).IsAuthenticated = isAuthenticated;
		((RtspResponseParser8)this.Session).TransportType = streamType;
	}
	
	protected override bool ParseDescribeResponse(string response)
	{
		if (!base.ParseDescribeResponse(response))
		{
			return false;
		}
		return ((RtspResponseParser8)this.Session).TryLogin(response, false);
	}
	
	protected override bool ParseSetupVideoResponse(string response)
	{
		if (!base.ParseSetupVideoResponse(response))
		{
			return false;
		}
		return ((RtspResponseParser8)this.Session).ProbeCapabilities(response, false);
	}
	
	protected override bool ParseSetupAudioResponse(string response)
	{
		if (!base.ParseSetupAudioResponse(response))
		{
			return false;
		}
		return ((RtspResponseParser8)this.Session).OpenControlChannel(response, false);
	}
	
	public override void StartStreaming(Action<byte[], bool> onVideoFrame, Action<byte[], bool> onAudioFrame, Action<byte[], bool> onMetadataFrame,
		Action<byte[]> onRawPacket, CancellationToken cancellationToken)
	{
		// The first pending frame is video whenever video is requested, so for VideoAndAudio index
		// 0 is video and index 1 is audio; for AudioOnly the audio frame sits at index 0.
		List<PendingFrame> pendingFrames = new List<PendingFrame>();
		if (((RtspResponseParser8)this.Session).FallbackTransportType == NetworkStreamType.VideoAndAudio || ((RtspResponseParser8)this.Session).FallbackTransportType == NetworkStreamType.VideoOnly)
		{
			PendingFrame videoFrame = new PendingFrame(0, 1, ((RtspResponseParser8)this.Session).PayloadTypeVideo, null, false, onVideoFrame, onRawPacket);
			pendingFrames.Add(videoFrame);
			// Configuration blobs are pushed through the video callback, flagged true, before any
			// receiver starts, so the consumer has codec setup ahead of the first frame.
			onVideoFrame(((RtspResponseParser8)this.Session).VideoConfigBytes, true);
			onVideoFrame(((RtspResponseParser8)this.Session).AudioConfigBytes, true);
		}
		if (((RtspResponseParser8)this.Session).FallbackTransportType == NetworkStreamType.VideoAndAudio || ((RtspResponseParser8)this.Session).FallbackTransportType == NetworkStreamType.AudioOnly)
		{
			PendingFrame audioFrame = new PendingFrame(0, 1, ((RtspResponseParser8)this.Session).PayloadTypeAudio, null, false, onAudioFrame, onRawPacket);
			pendingFrames.Add(audioFrame);
		}
		// An empty list means FallbackTransportType was none of the three handled values, and
		// streaming cannot start.
		if (pendingFrames.Count > 0)
		{
			if (((RtspResponseParser8)this.Session).FallbackTransportType == NetworkStreamType.VideoAndAudio)
			{
				// Both receivers are created and connected before either is started.
				this.videoReceiver = this.StartVideoReceiver(pendingFrames[0]);
				this.audioReceiver = this.StartAudioReceiver(pendingFrames[1]);
				this.videoReceiver.Start(-1);
				this.audioReceiver.Start(-1);
				return;
			}
			
			else if (((RtspResponseParser8)this.Session).FallbackTransportType == NetworkStreamType.VideoOnly)
			{
				this.videoReceiver = this.StartVideoReceiver(pendingFrames[0]);
				this.videoReceiver.Start(-1);
				return;
			}
			
			else if (((RtspResponseParser8)this.Session).FallbackTransportType == NetworkStreamType.AudioOnly)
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
		// A 15 second receive timeout bounds how long a receive can block on a silent stream.
		this.audioClient.Client.ReceiveTimeout = 15000;
		// Connecting fixes the remote endpoint, so the socket only accepts datagrams from the
		// camera host on the port taken from ChannelIndex.
		this.audioClient.Connect(base.Host, ((RtspResponseParser8)this.Session).ChannelIndex);
		UdpFrameReceiver receiver = new UdpFrameReceiver(this.audioClient, frame);
		return receiver.StartReceiving();
	}
	
	private ThreadHelper StartVideoReceiver(object state)
	{
		PendingFrame frame = (PendingFrame)state;
		this.videoClient.Client.ReceiveTimeout = 15000;
		// The remote video port is read from FrameRate on the session.
		this.videoClient.Connect(base.Host, ((RtspResponseParser8)this.Session).FrameRate);
		UdpFrameReceiver receiver = new UdpFrameReceiver(this.videoClient, frame);
		return receiver.StartReceiving();
	}
}
