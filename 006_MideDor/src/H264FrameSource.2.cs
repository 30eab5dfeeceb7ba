/*
 * Turns data pushed into a StreamDispatcher into RawH264Frame video events. The constructor routes
 * the dispatcher's FrameReady to OnH264Frame, which stamps each frame with PrepareFrame before
 * RaiseVideoFrame. ResetSessionState clears the dispatcher and starts fresh stream and channel
 * identities with zeroed counters.
 */
using System;
using Gardalor.Frames.Video;
using Gardalor.Frames;
using Basic.Logger;
using Gardalor.EventArgs;
using Gardalor.RealTimeFrameProviding;

public abstract class H264FrameSource : FrameProviderBase2
{
  protected StreamDispatcher frameDispatcher = new StreamDispatcher();
  public H264FrameSource(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) 
  {
    frameDispatcher.FrameReady = new StreamDispatcher.FrameReadyHandler(OnH264Frame);
  }

  protected override bool ResetSessionState()
  {
    frameDispatcher.Reset();
    StreamId = Guid.NewGuid();
    FrameIndex = 0;
    ChannelId = Guid.NewGuid();
    ChannelSequence = 0;
    return true;
  }

  protected void OnH264Frame(RawH264Frame b)
  {
    PrepareFrame(b);
    RaiseVideoFrame(b);
  }
}
