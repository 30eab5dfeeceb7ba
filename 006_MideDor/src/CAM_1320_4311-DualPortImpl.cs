/*
 * Streams camera video over TCP through a motion-aware decoder, using an H264VideoCodec for every
 * chunk. The constructor reads the "usenalunitvalidation" extra parameter, false when absent, into
 * that codec. OpenStream opens the session on cameraPort. PlaybackLoop wires the decoder to
 * PushFrame and starts streaming without submitting any headers first. The derived provider
 * resolves the port and sets up and releases the motion helper around the session.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Surveon;
using MideDor.DevCon.Surveon.Models;
using MideDor.DevCon.Surveon.Detection;
using Basic.Data;
using Gardalor.Frames.Video;

public abstract class ValidatedStreamProviderBase : CameraStreamBase
{
	protected Int32 cameraPort;
	protected SurveonMotionDetectionHelper motionHelper;
	private readonly VideoCodec2 nalValidator;

	protected VideoStreamDecoder videoAssembler;
	protected TcpStreamSession session;

	protected ValidatedStreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) :
		base(conParams, subParams)
	{
		// The helper is always created. Only the derived provider's IsCamMDEnabled check decides
		// whether it is initialised.
		motionHelper = new SurveonMotionDetectionHelper(conParams, this.OnMotionDetected, OnNoMotionDetected);
		bool useNalUnitValidation = base.GetAdditionalParam("usenalunitvalidation", false);
		nalValidator = new H264VideoCodec(useNalUnitValidation);
	}

	protected override bool OpenStream(CancellationToken b)
	{
		session = new TcpStreamSession(credentials, ipAddress, cameraPort,
										subParams.StreamType, conParams.IsSoundOn, conParams.IsIpv6Enabled);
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
		// The decoder is created per playback and assigned before StartStreaming, so OnVideoChunk
		// has a decoder to submit to.
		videoAssembler = new SurveonMotionStreamFactory(memoryManager, motionHelper);
		videoAssembler.FrameReceived += PushFrame;

		session.StartStreaming(OnVideoChunk, OnAudioChunk, b);
	}

	protected virtual void OnVideoChunk(ByteDataChunk chunk, MediaFrame frame)
	{
		videoAssembler.Submit(chunk, true, nalValidator);
	}

	protected void OnAudioChunk(ByteDataChunk chunk, MediaFrame frame)
	{
	}
}

public class ValidatedMotionStreamProvider : ValidatedStreamProviderBase
{
	private readonly SurveonCameraClient cameraClient;

	public ValidatedMotionStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams) :
		base(conParams, subParams)
	{
		cameraClient = new SurveonCameraClient(this.ConParams);
	}

	protected override bool OpenStream(CancellationToken b)
	{
		SetServerAndPort(80);
		// Initialize here and FreeResources in ClearSources are both guarded by IsCamMDEnabled, so
		// they stay paired.
		if (conParams.IsCamMDEnabled)
			motionHelper.Initialize();

		cameraPort = cameraClient.GetCameraPort(SurveonPortType.TCP);

		return base.OpenStream(b);
	}

	protected override void ClearSources()
	{
		if (conParams.IsCamMDEnabled && motionHelper != null)
			motionHelper.FreeResources();

		base.ClearSources();
	}
}
