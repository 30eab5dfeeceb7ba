using System;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Ganz.Basic.RTP.Core;

/// <summary>
/// FrameRelay assembles incoming video bytes into MJPEG frames and hands each one to
/// HandleMjpegFrame.
/// </summary>
public abstract class RtpSourceBase : FrameProviderBase2
{
    protected ConnectionEventKind FrameRelay;

	public RtpSourceBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
    {
        this.FrameRelay = new ConnectionEventKind(this.ReferencedBytes);
        this.FrameRelay.FrameAvailable = new ConnectionEventKind.MjpegFrameAvailable(this.HandleMjpegFrame);
    }

    /// <summary>
    /// Each connection starts a new stream and channel with counters at zero. No network work is
    /// done here.
    /// </summary>
    protected override bool Connect()
    {
        this.StreamId = Guid.NewGuid();
        this.FrameIndex = 0;
        this.ChannelId = Guid.NewGuid();
        this.ChannelSequence = 0;

        return true;
    }

    protected void HandleMjpegFrame(RawMJPEGFrame rawFrame)
    {
        SoundFrameHandler(rawFrame);
        base.ProcessNewStreamVideo(rawFrame);
    }
}
