/*
 * Shares one MPEG-4 parser among RTP providers. The constructor routes each parsed frame to
 * OnVideoFrame, which publishes it and passes it to PushFrame, and OpenStream resets that parser.
 */
using System;
using System.Threading;

using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public abstract class RtpVideoFrameProvider : FrameProviderBase3
{
	protected Mpeg4FrameParser5 Mpeg4Parser = new Mpeg4FrameParser5();

	public RtpVideoFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
		Mpeg4Parser.FrameReceived = new Mpeg4FrameParser5.FrameHandler(OnVideoFrame);
	}

	protected override bool OpenStream(CancellationToken token)
	{
		Mpeg4Parser.Reset();

		// New Guids and zeroed timestamps keep each opened stream apart from the previous one.
		StreamId = Guid.NewGuid();
		FrameTimestamp = 0L;

		MetadataStreamId = Guid.NewGuid();
		MetadataTimestamp = 0L;

		return true;
	}

	protected void OnVideoFrame(RawMPEG4Frame frame)
	{
		FrameProviderBase3.PublishRawFrame(frame);
		base.PushFrame(frame);
	}
}
