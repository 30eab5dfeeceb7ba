/*
 * Base for H264 frame providers. The constructor routes each frame completed by FrameCallbacks to
 * OnH264FrameReceived, which publishes it through the static FrameProviderBase3.PublishRawFrame
 * and then hands it to base.PushFrame.
 */
using Gardalor;
using Gardalor.Camera;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.SystemLog;
using System;
using System.Runtime.InteropServices;
using System.Threading;

public abstract class H264StreamBase5 : FrameProviderBase3
{
    protected H264FrameAssembler8 FrameCallbacks = new H264FrameAssembler8();

    /// <summary>
    /// Базовый конструктор для камер, работающих с transport parser'ом
    /// </summary>
    public H264StreamBase5(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        FrameCallbacks.FrameReady = OnH264FrameReceived;
    }


    protected void OnH264FrameReceived(RawH264Frame frame)
    {
        Gardalor.Frames.RawFrame rawFrame = frame;
        FrameProviderBase3.PublishRawFrame(rawFrame);
        base.PushFrame(rawFrame);
    }

    protected override bool OpenStream(CancellationToken cancellation)
    {
        // Resets the assembler on every open and issues new stream and metadata ids with
        // timestamps back at zero, so each opened stream starts with fresh identities.
        FrameCallbacks.Reset();

        base.StreamId = Guid.NewGuid();
        base.FrameTimestamp = 0L;
        base.MetadataStreamId = Guid.NewGuid();
        base.MetadataTimestamp = 0L;

        return true;
    }
}
