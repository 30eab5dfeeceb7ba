using System;
using System.Threading;
using MideDor.DevCon.Huviron.Basic.RTP.Core;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;

public abstract class MjpegRtspSourceBase : FrameProviderBase3
{
    protected MjpegFrameAssembler FrameReceiver;

    public MjpegRtspSourceBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        FrameReceiver = new MjpegFrameAssembler(ReferencedBytesFactory);
        FrameReceiver.FrameReceived = new MjpegFrameAssembler.FrameHandler(OnFrameReceived);
    }

    protected override bool Connect(CancellationToken token)
    {
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0L;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0L;
        return true;
    }

    protected void OnFrameReceived(RawMJPEGFrame frame)
    {
        FrameProviderBase3.PublishRawFrame(frame);
        base.ProcessVideoFrame(frame);
    }
}
