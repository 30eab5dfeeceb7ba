/*
 * Base for the RTP sources: owns the MPEG-4 unpacker their video callbacks feed, starts fresh
 * stream and channel ids with zeroed counters on each Connect, and publishes every unpacked frame
 * before raising the video event.
 */
using System;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public abstract class RtpStreamBase2 : FrameProviderBase2
{
    protected Mpeg4Unpacker frameSource = new Mpeg4Unpacker();
    public RtpStreamBase2(ConnectionParameters conParams,
        SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        frameSource.FrameReady = new Mpeg4Unpacker.Mpeg4FrameHandler(OnMpeg4Frame);
    }

    protected override bool Connect()
    {
        frameSource.Reset();
        
        StreamId = Guid.NewGuid();
        FrameIndex = 0;
        ChannelId = Guid.NewGuid();
        ChannelSequence = 0;
        return true;
    }

    protected void OnMpeg4Frame(RawMPEG4Frame frm)
    {
        FrameProviderBase2.PublishFrame(frm);
        RaiseVideoFrame(frm);
    }
}
