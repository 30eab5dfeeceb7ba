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

/// <summary>
/// Base for MJPEG sources whose frames are built by an assembler and returned through a callback.
/// </summary>
public abstract class MjpegParserStreamBase : FrameProviderBase3
{
    protected MjpegFrameAssembler Assembler;

    public MjpegParserStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        Assembler = new MjpegFrameAssembler(ReferencedBytesFactory);
        Assembler.FrameReceived = new MjpegFrameAssembler.FrameHandler(OnMjpegFrame);
    }

    /// <summary>
    /// Only fresh stream ids and zeroed timestamps are set here; the assembler is not reset on
    /// reconnect.
    /// </summary>
    protected override bool OpenConnection(CancellationToken token)
    {
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0L;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0L;

        return true;
    }

    protected void OnMjpegFrame(RawMJPEGFrame frame)
    {
        PublishRawFrame(frame);
        this.DeliverFrame(frame);
    }
}
