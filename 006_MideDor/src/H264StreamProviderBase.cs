/*
 * Turns pushed H.264 data into complete video frames through a shared FrameSink dispatcher and
 * passes each finished frame to the base provider. Opening a connection resets the dispatcher and
 * starts new video and sound identifiers with counters back at zero.
 */
using System;
using Basic.Contracts;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Basic.Utils;
using Basic.Utils.Network;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.Unit;

/// <summary>
/// Расширяет FrameProviderBase2, H264
/// </summary>
public abstract class H264StreamProviderBase : FrameProviderBase2
{
    protected FrameDispatcher4 FrameSink = new FrameDispatcher4();

    /// <summary>
    /// .ctor
    /// </summary>
    /// <param name="conParams"></param>
    /// <param name="subParams"></param>
    public H264StreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        // Subscribed once in the constructor, so every frame FrameSink completes reaches
        // OnFrameReady for the life of the instance.
        FrameSink.FrameReady += OnFrameReady;
    } // H264StreamProviderBase()

    // ++++ Overrides ++++

    protected override Boolean OpenConnection()
    {
        // Runs before new identifiers are issued, so the dispatcher starts each connection from a
        // reset state.
        FrameSink.Reset();

        //Для кадров вижек
        StreamId = Guid.NewGuid();
        FrameIndex = 0;

        //Для кадров звука
        ChannelId = Guid.NewGuid();
        ChannelSequence = 0;

        return true;
    }

    protected void OnFrameReady(RawH264Frame b)
    {
        // The frame is registered with the base class first and only then raised to video
        // handlers.
        FrameProviderBase2.RegisterFrame(b);
        OnVideoFrame(b);
    }
}
