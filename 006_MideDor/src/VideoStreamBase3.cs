/*
 * Base for video providers. It owns the MPEG-4 frame parser, sends each parsed frame to the static
 * publisher and then the base handler, and resets per-connection state on connect.
 */
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Threading;

public abstract class VideoStreamBase3 : FrameProviderBase3
{
    protected Mpeg4FrameParser6 FrameParser = new Mpeg4FrameParser6();

    public VideoStreamBase3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        FrameParser.FrameHandler = new Mpeg4FrameParser6.FrameReceivedHandler(OnVideoFrame);
    }

    protected override bool TryConnect(CancellationToken c)
    {
        // Clears parser state and issues new stream ids with timestamps restarted at 0, so frames
        // after a reconnect belong to a new stream. It always reports success.
        FrameParser.Reset();

        StreamId = Guid.NewGuid();
        FrameTimestamp = 0;

        MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;

        return true;
    }

    protected void OnVideoFrame(RawMPEG4Frame frame)
    {
        FrameProviderBase3.PublishRawFrame(frame);
        base.HandleMpeg4Frame(frame);
    }
}
