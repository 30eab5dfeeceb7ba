/*
 * Streams camera video over a TCP session through a motion-aware decoder. The base opens a
 * TcpStreamSession on cameraPort. PlaybackLoop then builds the decoder, wires its frames to
 * PushFrame and submits two fixed headers before streaming, so each later video chunk goes through
 * the same decoder. The derived provider resolves the port and, when camera motion detection is
 * on, initialises the helper before the session opens and frees it before the session closes.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Surveon.Models.CAM_1320_3351_4311.Video;
using MideDor.DevCon.Surveon.Models.CAM_1320_3351_4311.Video.Core;
using MideDor.DevCon.Surveon;
using MideDor.DevCon.Surveon.Models;
using MideDor.DevCon.Surveon.Detection;
using Basic.Data;
using Gardalor.Frames.Video;

public abstract class MotionStreamProviderBase : CameraStreamBase
{
	protected Int32 cameraPort;
	protected TcpStreamSession session;

	// Для возможности детектировать по Motion.
	protected SurveonMotionDetectionHelper motionHelper;
	/// <summary>
	/// These codec settings go with every Submit, both for the fixed headers and for network
	/// chunks.
	/// </summary>
	private readonly VideoCodec2 chunkSettings;
	private VideoStreamDecoder videoSource;

	protected MotionStreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) :
		base(conParams, subParams)
	{
		chunkSettings = new RawVideoCodec();
		motionHelper = new SurveonMotionDetectionHelper(conParams, this.OnMotionDetected,
																				OnNoMotionDetected);
	}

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

	protected override void PlaybackLoop(CancellationToken b)
	{
		// A new decoder is created on each PlaybackLoop, before StartStreaming, so OnVideoChunk
		// always finds it assigned.
		videoSource = new SurveonMotionStreamFactory(memoryManager, motionHelper);
		videoSource.FrameReceived += PushFrame;

		// MPEG4 visual object sequence and visual object headers.
		var sequenceHeader = new byte[] { 0x00, 0x00, 0x01, 0xB0, 0x01 };
		var objectHeader = new byte[] { 0x00, 0x00, 0x01, 0xB5, 0x89, 0x13 };
		// The object header is submitted before the sequence header. Both pass false, unlike the
		// true used for every network chunk.
		videoSource.Submit(objectHeader, false, chunkSettings);
		videoSource.Submit(sequenceHeader, false, chunkSettings);

		session.StartStreaming(OnVideoChunk, OnAudioChunk, b);
	}
	protected virtual void OnVideoChunk(ByteDataChunk chunk, MediaFrame frame)
	{
		videoSource.Submit(chunk, true, chunkSettings);
	}

	/// <summary>
	/// Audio chunks arrive only when sound is on, and they are discarded.
	/// </summary>
	protected void OnAudioChunk(ByteDataChunk chunk, MediaFrame frame)
	{
	}
}

public class MotionStreamProvider : MotionStreamProviderBase
{
	private readonly SurveonCameraClient cameraClient;

	public MotionStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) :
		base(conParams, subParams)
	{
		cameraClient = new SurveonCameraClient(this.ConParams);
	}

	protected override bool OpenStream(CancellationToken b)
	{
		// The server and port are set before the port query. cameraPort must be known before
		// base.OpenStream builds the session with it.
		SetServerAndPort(80);
		if (conParams.IsCamMDEnabled)
			motionHelper.Initialize();

		cameraPort = cameraClient.GetCameraPort(SurveonPortType.TCP);

		return base.OpenStream(b);
	}

	protected override void ClearSources()
	{
		// FreeResources is guarded by the same flag that guarded Initialize, so the two calls stay
		// paired.
		if (conParams.IsCamMDEnabled && motionHelper != null)
			motionHelper.FreeResources();

		base.ClearSources();
	}
}
