/*
 * Opens a VdgHttpStream to the camera, runs its video chunks through a VideoStreamDecoder and
 * hands each decoded raw frame to the base class; audio, metadata and motion chunks are received
 * and dropped. OnConnect must succeed before OnPrepareStream, which uses the open stream.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;

public abstract class AbstractCameraStream: FrameProviderBase7
{
	private readonly VideoCodec2 nalUnitValidator;

	private VideoStreamDecoder frameSource;

	protected VdgHttpStream vdgStream;

	public AbstractCameraStream(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		// Defaults to false when the parameter is absent, and the flag only configures the
		// validator passed to every Submit call.
		bool isHKDevice = base.GetBoolParameter("usenalunitvalidation", defaultValue: false);
		nalUnitValidator = new NalUnitValidator(isHKDevice);
	}

	protected override bool OnConnect(CancellationToken token)
	{
        if (conParams.IsSoundOn)
		{
			vdgStream = new VdgHttpStream(credentials, host, port, url, conParams.IsNarrow, VdgStreamType.VideoAndAudio, new byte[3] { 1, 3, 2 });
        }
		else
		{
			vdgStream = new VdgHttpStream(credentials, host, port, url, conParams.IsNarrow, VdgStreamType.VideoOnly, new byte[3] { 1, 3, 2 });
		}
		return vdgStream.Connect();
	}

	protected override void OnDisconnect()
	{
		try
		{
			if (vdgStream != null)
			{
				vdgStream.Disconnect();
				vdgStream = null;
			}
		}
		catch (Exception)
		{
			// Cleared before rethrowing, so a failed disconnect still leaves no stale stream to
			// reuse.
			vdgStream = null;
			throw;
		}
	}

	protected override void OnPrepareStream(CancellationToken token)
	{
		frameSource = new VideoStreamDecoder(referencedBytesFactory);
		// Subscribed before ReceiveData starts delivering chunks, so frames decoded from the first
		// chunks also reach the base class.
		frameSource.FrameReceived += new Action<RawVideoFrame>(base.OnRawVideoFrame);
		vdgStream.ReceiveData(OnVideoData, OnAudioData, OnMetadata, OnMotionData, token);
	}

	private void OnVideoData(ByteDataChunk chunk)
	{
		frameSource.Submit(chunk, isVideo: true, nalUnitValidator);
	}

	private void OnAudioData(ByteDataChunk chunk)
	{
	}

	private void OnMetadata(ByteDataChunk chunk)
	{
	}

	private void OnMotionData(ByteDataChunk chunk)
	{
	}
}
