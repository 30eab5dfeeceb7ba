/*
 * Frames assembled by Dispatcher reach the provider here: the constructor binds FrameAssembled to
 * OnH264Frame, which passes each frame to ProcessTransportMessage and then VideoFrameReceived.
 */
using System;

using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public abstract class H264FrameSourceBase : FrameProviderBase2
{
    protected RawFramesTransportWrapper Dispatcher = new RawFramesTransportWrapper();

    public H264FrameSourceBase(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        Dispatcher.FrameAssembled = new RawFramesTransportWrapper.FrameHandler(OnH264Frame);
    }

    protected override bool OpenConnection()
    {
        // Clearing the Dispatcher and issuing new ids with zeroed counters gives each reconnect a
        // separate stream.
        Dispatcher.Reset();
        StreamId = Guid.NewGuid();
        FrameIndex = 0L;
        ChannelId = Guid.NewGuid();
        ChannelSequence = 0L;
        return true;
    }

    protected void OnH264Frame(RawH264Frame frame)
    {
        FrameProviderBase2.ProcessTransportMessage(frame);
        base.VideoFrameReceived(frame);
    }
}
