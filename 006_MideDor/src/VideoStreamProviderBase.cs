using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Sessions;
using Gardalor.Frames.Video;
using Mpeg4Depacketizer = Mpeg4StreamParser2;

public abstract class VideoStreamProviderBase : FrameProviderBase2
{
    protected Mpeg4Depacketizer mpeg4Depacketizer = new Mpeg4Depacketizer();

    public VideoStreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        mpeg4Depacketizer.FrameReceived = new Mpeg4Depacketizer.Mpeg4FrameHandler(HandleMpeg4Frame);
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        mpeg4Depacketizer.Reset();
        StreamId = Guid.NewGuid();
        startTicks = 0;

        streamId = Guid.NewGuid();
        endTicks = 0;

        return true;
    }

    protected void HandleMpeg4Frame(RawMPEG4Frame newFrame)
    {
        FrameProviderBase2.StampFrame(newFrame);
        base.PushFrame(newFrame);
    }

}
