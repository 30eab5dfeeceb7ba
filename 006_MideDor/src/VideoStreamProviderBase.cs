using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Sessions;
using Gardalor.Frames.Video;

public abstract class VideoStreamProviderBase : FrameProviderBase2
{
    protected Mpeg4Depacketizer mpeg4Depacketizer = new Mpeg4Depacketizer();

    public VideoStreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        mpeg4Depacketizer.FrameReady = new Mpeg4Depacketizer.Mpeg4FrameHandler(HandleMpeg4Frame);
    }

    protected override bool PrepareStream()
    {
        mpeg4Depacketizer.Start();
        StreamId = Guid.NewGuid();
        FrameIndex = 0;

        ChannelId = Guid.NewGuid();
        ChannelSequence = 0;

        return true;
    }

    protected void HandleMpeg4Frame(RawMPEG4Frame newFrame)
    {
        FrameProviderBase2.UpdateFrameInfo(newFrame);
        base.OnRawVideoFrame(newFrame);
    }

}
