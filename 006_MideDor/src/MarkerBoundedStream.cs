using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Data;
using Basic.Parsing.TransportLevel;

public abstract class MarkerBoundedStream : CameraStreamBase
{
    private ArchiveFrameDecoder _parser;
    private readonly EncoderSettings _chunkForwarder = new ChunkForwarder();

    public MarkerBoundedStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void ProcessFrame(CancellationToken ct)
    {
        _parser = new ArchiveFrameDecoder(ByteRefFactory);
        _parser.FrameReceived += OnNewVideFrameReceived;

        ChunkReader2 reader = ChunkReaderFactory.Create<ChunkReader2>(Connection);
        while (!ct.IsCancellationRequested)
        {
            ByteDataChunk segment = reader.Read(ct);
            ParseSegment(segment);
        }
    }

    protected override IChunkSource CreatePattern()
    {
        // The JPEG SOI (FF D8) and EOI (FF D9) markers bound each frame.
        byte[] jpegStart = new byte[] { 0xFF, 0xD8 };
        byte[] jpegEnd = new byte[] { 0xFF, 0xD9 };
        return new BorderPattern(PatternMemory, jpegStart, jpegEnd, (IncomingBorder)3);
    }

    private void ParseSegment(ByteDataChunk segment)
    {
        // Null or empty segments are skipped and never reach the parser.
        if (segment == null || segment.Length <= 0)
            return;

        _parser.Parse(segment, true, _chunkForwarder);
    }
}
