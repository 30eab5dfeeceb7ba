/*
 * Passes the stream through in raw blocks with no framing. Each ReadChunk reads up to ChunkSize
 * bytes via ReadFromStream and returns what is buffered.
 */
using Basic.Data;
using Basic.Parsing.TransportLevel;
using System;
using System.IO;

[Obsolete("Устарело от 01.10.2014. Следует использоавть Stream.Read для упрощения понимания кода")]
public class LegacySimpleLoader : FrameParserBase
{
    public override ParserType ParserType => GetParserType();

    public ParserType GetParserType()
    {
        return ParserType.SimplestLoader;
    }

    public LegacySimpleLoader(Stream stream)
    {
        InputStream = stream;
    }

    public ByteDataChunk ReadChunk()
    {
        ReadFromStream(ChunkSize);

        DataChunk.BeginOffset = StartOffset;
        DataChunk.Length = DataEnd;
        
        // Offsets are reset so the next call fills the buffer from its start.
        StartOffset = 0;
        DataEnd = 0;
        Count = DataEnd - StartOffset;

        return DataChunk;
    }
}
