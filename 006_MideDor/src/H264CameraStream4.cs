/*
 * Passes H.264 frames completed by H264Assembler to publication and the base push, and starts each
 * stream session with a reset assembler, new stream and metadata identifiers, and timestamps at
 * zero.
 */
using System;
using System.Net.Sockets;
using System.Threading;

using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

using Basic.Deprecated;
using Basic;

public abstract class H264CameraStream4 : FrameProviderBase3
{
    protected H264FrameAssembler4 H264Assembler = new H264FrameAssembler4();

    public H264CameraStream4(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // Wiring the callback here means every frame the assembler completes reaches OnH264Frame.
        H264Assembler.FrameReceived = OnH264Frame;
    }

    protected void OnH264Frame(RawH264Frame data)
    {
        FrameProviderBase3.PublishRawFrame(data);
        PushFrame(data);
    }

    protected override bool OpenStream(CancellationToken token)
    {
        H264Assembler.ResetState();

        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;

        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;

        return true;
    }
}
