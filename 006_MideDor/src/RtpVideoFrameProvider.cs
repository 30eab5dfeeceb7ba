using System;
using System.Threading;

using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public abstract class RtpVideoFrameProvider : FrameProviderBase3
{
	protected Mpeg4StreamParser Mpeg4Parser = new Mpeg4StreamParser();

	public RtpVideoFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
		Mpeg4Parser.FrameReceived = new Mpeg4StreamParser.FrameReceivedHandler(OnVideoFrame);
	}

	protected override bool OpenStream(CancellationToken token)
	{
		Mpeg4Parser.Reset();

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
