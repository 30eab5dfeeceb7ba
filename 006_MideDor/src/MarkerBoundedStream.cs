/*
 * Supplies the read loop for camera streams whose frames are bounded by JPEG markers. LoopBody
 * creates a new decoder wired to PushFrame, then reads chunks until cancellation and submits each
 * non-empty one. CreateRtpParser sets the borders to the JPEG start-of-image and end-of-image
 * markers.
 */
using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Data;
using Basic.Parsing.TransportLevel;
using EncoderSettings = VideoCodec2;
using ChunkForwarder = PlainVideoCodec;
using ChunkReader2 = PatternParser2;
using IChunkSource = ParserParameters;
using BorderPattern = PatternParser3;

public abstract class MarkerBoundedStream : CommonCameraStream
{
    private ArchiveFrameDecoder _parser;
    /// <summary>
    /// One forwarder instance is shared by every Submit call.
    /// </summary>
    private readonly EncoderSettings _chunkForwarder = new ChunkForwarder();

    public MarkerBoundedStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void LoopBody(CancellationToken ct)
    {
        _parser = new ArchiveFrameDecoder(memoryManager);
        _parser.FrameReceived += PushFrame;

        ChunkReader2 reader = frameAssembler.CreateParser<ChunkReader2>(frameSource);
        while (!ct.IsCancellationRequested)
        {
            ByteDataChunk segment = reader.ReadChunk(ct);
            ParseSegment(segment);
        }
    }

    protected override IChunkSource CreateRtpParser()
    {
        // FF D8 and FF D9 are the JPEG SOI and EOI markers.
        byte[] jpegStart = new byte[] { 0xFF, 0xD8 };
        byte[] jpegEnd = new byte[] { 0xFF, 0xD9 };
        return new BorderPattern(stream, jpegStart, jpegEnd, (IncomingBorder)3);
    }

    private void ParseSegment(ByteDataChunk segment)
    {
        // Null or zero-length chunks are skipped rather than submitted.
        if (segment == null || segment.Length <= 0)
            return;

        _parser.Submit(segment, true, _chunkForwarder);
    }
}
