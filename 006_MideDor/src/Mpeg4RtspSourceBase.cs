/*
 * Parses MPEG-4 video for derived RTSP sources: FrameParser reports each frame to OnFrameReceived,
 * which publishes it through the static call and then pushes it, and OpenStream clears the parser
 * and sets new ids and zero timestamps for every session, returning true.
 */
using System;
using System.Threading;
using MideDor.DevCon.Huviron.Basic.RTP.Core;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public abstract class Mpeg4RtspSourceBase : FrameProviderBase3
{
    protected Mpeg4FrameParser8 FrameParser = new Mpeg4FrameParser8();

    public Mpeg4RtspSourceBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        FrameParser.FrameReceived = new Mpeg4FrameParser8.FrameHandler(OnFrameReceived);
    }

    protected override bool OpenStream(CancellationToken token)
    {
        FrameParser.Reset();

        StreamId = Guid.NewGuid();
        FrameTimestamp = 0L;
        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0L;
        return true;
    }

    protected void OnFrameReceived(RawMPEG4Frame frame)
    {
        FrameProviderBase3.PublishRawFrame(frame);
        base.PushFrame(frame);
    }
}
