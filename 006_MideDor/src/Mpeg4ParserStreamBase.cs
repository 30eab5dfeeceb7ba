/*
 * MPEG-4 counterpart of H264StreamBase3. Parser's finished frames are published and delivered
 * through OnMpeg4Frame, and each OpenConnection starts fresh.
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

public abstract class Mpeg4ParserStreamBase : FrameProviderBase3
{
    protected Mpeg4FrameParser7 Parser = new Mpeg4FrameParser7();

    public Mpeg4ParserStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        :base(conParams, subParams)
    {
        Parser.FrameReceived = new Mpeg4FrameParser7.FrameHandler(OnMpeg4Frame);
    }

    protected override bool OpenConnection(CancellationToken token)
    {
        // Reset drops parser state from any earlier connection; then new stream and metadata ids
        // and zero timestamps are set, with no I/O.
        Parser.Reset();

        StreamId = Guid.NewGuid();
        FrameTimestamp = 0L;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0L;

        return true;
    }

    protected void OnMpeg4Frame(RawMPEG4Frame frame)
    {
        PublishRawFrame(frame);
        this.DeliverFrame(frame);
    }
}
