using Gardalor.Frames.Video;
using System;
using System.Threading;

public abstract class MjpegStreamProvider8 : FrameProviderBase3 {
    protected MjpegFrameAssembler mjpegAssembler;
    public MjpegStreamProvider8(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) {
        mjpegAssembler = new MjpegFrameAssembler(ReferencedBytesFactory);
        mjpegAssembler.FrameReceived = new MjpegFrameAssembler.FrameReceivedHandler(OnMjpegFrameReceived);
    }
    protected override bool InitializeSession(CancellationToken token) {
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0L;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0L;
        return true;
    }
    protected void OnMjpegFrameReceived(RawMJPEGFrame frame) {
        FrameProviderBase3.PublishRawFrame(frame);
        base.PushVideoFrame(frame);
    }
}
