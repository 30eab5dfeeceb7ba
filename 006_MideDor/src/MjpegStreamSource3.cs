using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Threading;

/// <summary>
/// Base for MJPEG sources: the assembler collects JPEG data and raises FrameReady for each complete
/// image.
/// </summary>
public abstract class MjpegStreamSource3 : FrameProviderBase3
{
    protected MjpegFrameAssembler jpegFrameWriter;

    public MjpegStreamSource3(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        jpegFrameWriter = new MjpegFrameAssembler(ReferencedBytesFactory);
        jpegFrameWriter.FrameReady = HandleMjpegFrame;
    }

    /// <summary>
    /// Gives each connection new stream ids and zeroed timestamps; unlike the H.264 base, the
    /// assembler is not reset here.
    /// </summary>
    protected override bool TryConnect(CancellationToken cancellationToken)
    {
        StreamId = Guid.NewGuid();
        FrameTimestamp = 0; MetadataStreamId = Guid.NewGuid();
        MetadataTimestamp = 0;
        return true;
    }

    protected void HandleMjpegFrame(RawMJPEGFrame mJPegFrame)
    {
        FrameProviderBase3.PublishRawFrame(mJPegFrame);
        base.OnVideoFrame(mJPegFrame);
    }
}
