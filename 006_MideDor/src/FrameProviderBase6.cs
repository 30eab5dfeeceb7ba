/*
 * Base for archive frame providers, wiring assemblers and a pacer to the public callbacks. Video
 * runs from the assembler into the subclass's OnVideoFrame, which is expected to queue frames on
 * the pacer; the pacer then raises VideoFrameReceived. Sound frames skip the pacer and go straight
 * to SoundFrameReceived.
 */
using System;
using Gardalor;
using Gardalor.Compression;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Collections;

public abstract class FrameProviderBase6
{
	protected readonly ConnectionParameters ConParams;

	protected readonly FrameRatePacer speedControl;

	protected readonly FrameAssembler3 videoFrameSource;

	protected readonly SoundFrameAssembler soundFrameSource;

	protected readonly bool isFastSpeed;

	public Action<RawVideoFrame> VideoFrameReceived;

	public Action<RawSoundFrame> SoundFrameReceived;

	protected abstract void OnVideoFrame(RawVideoFrame p0);

	public abstract void StartPlayback(ArchivePlaybackRequest p0);

	public abstract void StopPlayback();

	protected FrameProviderBase6(ConnectionParameters conParams, ArchiveSubStreamParameters subParams, IBytesMemoryManager bytesMemoryManager)
	{
		ConParams = conParams;
		speedControl = new FrameRatePacer(subParams.Speed, RaiseVideoFrame);
		// Speeds strictly above 2.0 count as fast: 4.0 sets the flag, 2.0 does not.
		isFastSpeed = subParams.Speed > 2.0;
		videoFrameSource = new FrameAssembler3(bytesMemoryManager);
		videoFrameSource.FrameReceived += OnVideoFrame;
		soundFrameSource = new SoundFrameAssembler(bytesMemoryManager);
		soundFrameSource.SoundFrameReady += RaiseSoundFrame;
	}

	private void RaiseVideoFrame(RawFrame b)
	{
		// Copying the delegate first means a handler cleared between the null check and the call
		// cannot cause a null call.
		Action<RawVideoFrame> handler = VideoFrameReceived;
		if (handler != null)
		{
			// The pacer hands back RawFrame, so only video frames may be queued on it or this cast
			// throws.
			handler((RawVideoFrame)b);
		}
	}

	private void RaiseSoundFrame(RawSoundFrame b)
	{
		Action<RawSoundFrame> action = SoundFrameReceived;
		if (action != null)
		{
			action(b);
		}
	}
}
