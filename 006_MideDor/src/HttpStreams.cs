/*
 * Turns the HTTP transport into video frames. ReadLoop wires a VideoFrameSource to OnFrame, then
 * pulls chunks from a ChunkReader3 resolved for the transport. It pushes each chunk into the
 * source with the same frameSettings instance until cancellation. CreateJpegPattern defines how
 * the byte stream is cut into images.
 */
using System;
using System.Threading;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;

/// <summary>
/// Базовый драйвер получения JPEG-кадров из HTTP-потока
/// </summary>
public abstract class HttpStreams : HttpStreamProviderBase
{
    private VideoFrameSource frameSource;
    private readonly CameraSettings frameSettings = new FrameBuffer6();

    public HttpStreams(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void ReadLoop(CancellationToken token)
    {
        frameSource = new VideoFrameSource(ReferencedBytesFactory);
        frameSource.FrameReady += new Action<RawVideoFrame>(OnFrame);

        var reader = ServiceLocator.Resolve<ChunkReader3>(transport);
        while (!token.IsCancellationRequested)
        {
            ByteDataChunk chunk = reader.ReadChunk(token);
            PushChunk(chunk);
        }
    }

    protected override TransportPattern CreateJpegPattern()
    {
        // Images are delimited by the JPEG start-of-image and end-of-image markers, with
        // maxFrameSize passed to the parser as its size limit.
        var jpegStart = new byte[] { 0xFF, 0xD8 };
        var jpegEnd = new byte[] { 0xFF, 0xD9 };
        return new MultipartBorderParser(maxFrameSize, jpegStart, jpegEnd, IncomingBorder.Both);
    }

    private void PushChunk(ByteDataChunk chunk)
    {
        frameSource.Push(chunk, true, frameSettings);
    }
}
