/*
 * Base for H.264 sources that turns each frame completed by Assembler into a published and
 * delivered frame, and starts every connection with a cleared assembler and new stream identities.
 */
using Gardalor.Config;
using Gardalor.Frames.Video;
using Basic.Config;
using Basic.Device.CameraService;
using Basic.Frames;
using Basic.Frames.Container;
using Basic.Frames.Video;
using Basic.GizmoClient;
using Basic.RealTimeFrameProviding;
using Basic.Utils.Network;
using System;
using System.Net.Sockets;
using System.Threading;

public abstract class H264StreamBase3 : FrameProviderBase3
{
    protected H264FrameAssembler12 Assembler = new H264FrameAssembler12();
    
    public H264StreamBase3(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Assembler.FrameCallback = new H264FrameAssembler12.FrameReadyHandler(OnH264Frame);
    }

    protected void OnH264Frame(RawH264Frame frame)
    {
        PublishRawFrame(frame);
        this.DeliverFrame(frame);
    }

    /// <summary>
    /// Does no network work: it resets the assembler so no partial frame carries over, assigns new
    /// stream and metadata ids, and zeroes both timestamps before returning true.
    /// </summary>
    protected override bool OpenConnection(CancellationToken token)
    {
        Assembler.Reset();

        StreamId = Guid.NewGuid();
        FrameTimestamp = 0L;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0L;

        return true;
    }
}
