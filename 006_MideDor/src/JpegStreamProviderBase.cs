/*
 * Base for providers that read a stream of JPEG images over HTTP. The stream is cut into single
 * images between the JPEG start and end markers. PlaybackLoop reads them until cancelled and
 * submits each non-empty one to a FrameAssembler3, whose finished frames go to PushFrame. Derived
 * classes supply the connection details.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Parsing.TransportLevel.Pattern;
using System.Threading;

/// <summary>
/// Базовый поставщик кадров из потока JPEG изображений.
/// </summary>
public abstract class JpegStreamProviderBase : HttpStreamSourceBase
{
    /// <summary>
    /// Replaced on every run of PlaybackLoop, so it holds no state across runs.
    /// </summary>
    private FrameAssembler3 _videoFrameDecoder;

    private readonly IFrameContext _LowmjMessageProtocol = new PlainVideoCodec();

    public JpegStreamProviderBase(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        // Created on each call of PlaybackLoop, with a fresh FrameDecoded subscription.
        _videoFrameDecoder = new FrameAssembler3(memoryManager);
        _videoFrameDecoder.FrameReceived += new System.Action<Gardalor.Frames.Video.RawVideoFrame>(PushFrame);
        var reader = frameAssembler.CreateParser<PatternParser2>(frameSource);
        // Опрос камеры до остановки.
        while (!token.IsCancellationRequested)
        {
            var packet = reader.ReadChunk(token);
            ProcessPacket(packet);
        }
    }

    protected override ChunkParser CreateRtpParser()
    {
        // 0xFF 0xD8 and 0xFF 0xD9 are the standard JPEG start-of-image and end-of-image markers.
        var startMarker = new byte[] { 0xff, 0xd8 };
        var endMarker = new byte[] { 0xff, 0xd9 };
        // IncomingBorder.Both is passed so that each chunk spans from one start marker to the next
        // end marker, one image per chunk.
        return new BorderPatternMatcher(responseStream, startMarker, endMarker, IncomingBorder.Both);
    }

    private void ProcessPacket(ByteDataChunk packet)
    {
        // A null chunk or an empty one, such as a read that ends without data, is skipped rather
        // than submitted.
        if (packet == null || packet.Length <= 0)
            return;
        _videoFrameDecoder.Submit(packet, true, _LowmjMessageProtocol);
    }
}
