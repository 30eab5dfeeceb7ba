using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;

#region DevCon Streaming implementation
public abstract class MjpegFrameProviderBase2 : FrameProviderBase3
{
    #region private data
    protected MjpegFrameAssembler Dispatcher;
    #endregion

    #region constructors
    public MjpegFrameProviderBase2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Dispatcher = new MjpegFrameAssembler(ReferencedBytesFactory);

        Dispatcher.FrameAssembled = new MjpegFrameAssembler.FrameHandler(OnMjpegFrame);
    }
    #endregion

    #region virtual methods overriding
    protected override bool Connect(CancellationToken token)
    {
        StreamId = System.Guid.NewGuid();
        FrameTimestamp = 0;
        MetadataStreamId = System.Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }

    protected void OnMjpegFrame(RawMJPEGFrame frame)
    {
        FrameProviderBase3.PublishRawFrame(frame);
        base.NotifyVideoFrame(frame);
    }
    #endregion
}
#endregion
