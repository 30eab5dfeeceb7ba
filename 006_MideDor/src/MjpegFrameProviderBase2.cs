/*
 * Base class for providers that build MJPEG frames from incoming bytes: a MjpegFrameAssembler
 * created on the provider's memoryManager reports each finished frame to OnMjpegFrame, which
 * stamps it and pushes it to the base provider.
 */
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Video;

#region DevCon Streaming implementation
public abstract class MjpegFrameProviderBase2 : LegacyFrameProvider
{
    #region private data
    protected MjpegFrameAssembler Dispatcher;
    #endregion

    #region constructors
    public MjpegFrameProviderBase2(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Dispatcher = new MjpegFrameAssembler(memoryManager);

        Dispatcher.FrameReceived = new MjpegFrameAssembler.FrameHandler(OnMjpegFrame);
    }
    #endregion

    #region virtual methods overriding
    /// <summary>
    /// Only assigns fresh session and stream identifiers and zeroes both tick bounds; it always
    /// returns true.
    /// </summary>
    protected override bool OpenStream(CancellationToken token)
    {
        sessionId = System.Guid.NewGuid();
        startTicks = 0;
        streamId = System.Guid.NewGuid();
        endTicks = 0;
        return true;
    }

    protected void OnMjpegFrame(RawMJPEGFrame frame)
    {
        LegacyFrameProvider.StampFrame(frame);
        base.PushFrame(frame);
    }
    #endregion
}
#endregion
