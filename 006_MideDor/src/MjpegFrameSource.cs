/*
 * Emits RawMJPEGFrame video events: the ConnectionEventKind built in the constructor calls
 * OnMjpegFrame for each frame it produces, and that handler stamps the frame with PrepareFrame
 * before RaiseVideoFrame.
 */
using System;
using Gardalor.Frames.Video;
using Gardalor.Frames;
using Basic.Logger;
using Gardalor.EventArgs;
using Gardalor.RealTimeFrameProviding;

public abstract class MjpegFrameSource : FrameProviderBase2
{
  protected ConnectionEventKind frameEmitter;
  public MjpegFrameSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
  {
    frameEmitter = new ConnectionEventKind(ReferencedBytes);
    frameEmitter.FrameReady = new ConnectionEventKind.FrameReadyHandler(OnMjpegFrame);
  }

  /// <summary>
  /// Each new session gets new stream and channel ids with both counters back at zero; the emitter
  /// is not reset here.
  /// </summary>
  protected override bool ResetSessionState()
  {
    StreamId = Guid.NewGuid();
    FrameIndex = 0;
    ChannelId = Guid.NewGuid();
    ChannelSequence = 0;
    return true;
  }

  protected void OnMjpegFrame(RawMJPEGFrame b)
  {
    PrepareFrame(b);
    RaiseVideoFrame(b);
  }
}
