/*
 * Gathers incoming bytes in a PacketSink that raises FrameReady with MJPEG frames. Each frame is
 * registered and passed to video handlers. Opening a connection only issues new stream and channel
 * identifiers and restarts their counters.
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
/// Расширяет FrameProviderBase2, MJPEG over TCP, MJPEG over HTTP
/// </summary>
public abstract class MjpegStreamProviderBase : FrameProviderBase2
{
    protected ConnectionEventKind PacketSink;

    public MjpegStreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
        // Built from ReferencedBytes and subscribed in the constructor, so derived classes can
        // write to it as soon as they are created.
        PacketSink = new ConnectionEventKind(ReferencedBytes);
        PacketSink.FrameReady += OnFrameReady;
    } // MjpegStreamProviderBase()

    // ++++ Overrides ++++

    protected override Boolean OpenConnection()
    {
        //Для кадров вижек
        StreamId = Guid.NewGuid();
        FrameIndex = 0;

        //Для кадров звука
        ChannelId = Guid.NewGuid();
        ChannelSequence = 0;

        // No network work is done here; derived classes open the socket after calling this.
        return true;
    } // OpenConnection()

    protected void OnFrameReady(RawMJPEGFrame b)
    {
        FrameProviderBase2.RegisterFrame(b);
        OnVideoFrame(b);
    }
}
