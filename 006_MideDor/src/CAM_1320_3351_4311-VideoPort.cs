/*
 * Plays camera video over a TCP session with a plain decoder and no motion detection. OpenStream
 * builds and opens a TcpStreamSession on cameraPort. PlaybackLoop creates the decoder, wires its
 * output to PushFrame and starts streaming, after which each video chunk is submitted with
 * frameSettings. The derived provider looks up the TCP port before the base opens the session.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using MideDor.DevCon.Surveon;
using MideDor.DevCon.Surveon.Detection;
using MideDor.DevCon.Surveon.Models;
using MideDor.DevCon.Surveon.Models.CAM_1320_3351_4311.Video;
using MideDor.DevCon.Surveon.Models.CAM_1320_3351_4311.Video.Core;

public abstract class BaseStreamProvider : CameraStreamBase
{
	#region Properties and fields

	private VideoStreamDecoder videoSource;
	protected Int32 cameraPort;
	protected TcpStreamSession session;
	private readonly VideoCodec2 frameSettings = new PlainVideoCodec();
	#endregion

	#region Constructors

	public BaseStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) :
		base(conParams, subParams)
	{
	}
	#endregion

	#region Overrides
	protected override bool OpenStream(CancellationToken b)
	{
		session = new TcpStreamSession(credentials,
			ipAddress, cameraPort, subParams.StreamType,
			conParams.IsSoundOn, conParams.IsIpv6Enabled);
		return session.Open();
	}

	protected override void ClearSources()
	{
		if (session != null)
		{
			session.Disconnect();
			session = null;
		}
	}
	#endregion

	protected override void PlaybackLoop(CancellationToken b)
	{
		// The decoder is built before StartStreaming, so chunk callbacks always find it ready.
		videoSource = new VideoStreamDecoder(memoryManager);
		videoSource.FrameReceived += PushFrame;

		session.StartStreaming(OnVideoChunk, OnAudioChunk, b);
	}
	protected virtual void OnVideoChunk(ByteDataChunk chunk, MediaFrame frame)
	{
		videoSource.Submit(chunk, true, frameSettings);
	}

	/// <summary>
	/// Audio arrives here only when sound is on, and the data is ignored.
	/// </summary>
	protected void OnAudioChunk(ByteDataChunk chunk, MediaFrame frame)
	{
	}
}

public class SurveonVideoStreamProvider : BaseStreamProvider
{
	private readonly SurveonCameraClient cameraClient;

	public SurveonVideoStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) :
		base(conParams, subParams)
	{
		cameraClient = new SurveonCameraClient(this.ConParams);
	}

	protected override bool OpenStream(CancellationToken b)
	{
		SetServerAndPort(80);
		// This must come before base.OpenStream, which passes cameraPort to the session.
		cameraPort = cameraClient.GetCameraPort(SurveonPortType.TCP);

		return base.OpenStream(b);
	}
}
