using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Threading;

/// <summary>
/// Base for connections that assemble MJPEG frames and forward each one through the base provider.
/// </summary>
public abstract class H264Connection : FrameProviderBase3 {
    #region Fields
    protected MjpegFrameAssembler Dispatcher;
    #endregion


    public H264Connection(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) {
        Dispatcher = new MjpegFrameAssembler(ReferencedBytesFactory);
        Dispatcher.FrameReceived = MJPEG_FrameGenegated;
    }

    protected override bool Prepare(CancellationToken token) {
        // Each Prepare starts a new stream id and timestamps from zero, so frames of different
        // sessions are told apart.
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;

        return true;
    }

    protected void MJPEG_FrameGenegated(RawMJPEGFrame frame) {
        PublishRawFrame(frame);
        SendFrame(frame);
    }
}
