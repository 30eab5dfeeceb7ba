/*
 * Splits an HTTP-like byte stream into bodies. Header lines ending in CR LF are scanned for
 * Content-Length, DataLen and Content-Type, and once a blank line follows a known length, that
 * many body bytes are returned as one chunk. ReadChunk drives the loop, refilling the base class
 * buffer through ReadFromStream and calling TryFindContentLength when enough bytes are buffered.
 * BodyLength and ContentType expose what the last parsed header declared.
 */
using Basic.Data;
using Basic.Exceptions;
using Basic.Parsing.TransportLevel;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;

[Obsolete("Следует использовать HttpParser", false)]
public class LegacyHttpParser : FrameParserBase
{
    private System.Text.RegularExpressions.Regex digitsRegex;
    private bool dataAvailable;
    private int packetLength;
    private string contentType;

    public override ParserType ParserType => GetParserType();

    public ParserType GetParserType()
    {
        return ParserType.MainParser;
    }

    public LegacyHttpParser(Stream stream)
    {
        digitsRegex = new System.Text.RegularExpressions.Regex("\\d+", System.Text.RegularExpressions.RegexOptions.Compiled);
        InputStream = stream;
        // Header scanning starts only once more than 14 bytes, the length of "Content-Length", are
        // buffered.
        RequiredLength = "Content-Length".Length;
        dataAvailable = false;
        packetLength = -1;
        contentType = string.Empty;
    }

    /// <summary>
    /// Walks from StartOffset with begin one byte behind i, and each CR LF pair closes a line
    /// running from basebegin up to the CR. Example: for "Content-Length: 5\r\n\r\nhello" at offset
    /// 0, the first line sets packetLength to 5 and the blank line at 19–20 sets result, so
    /// StartOffset becomes 21 and Count becomes 5.
    /// </summary>
    protected virtual bool TryFindContentLength()
    {
        bool result = false;
        var begin = StartOffset;
        var basebegin = begin;
        for (var i = begin + 1; !result && i < DataEnd; i++)
        {
            if (Buffer[begin] == 13 && Buffer[i] == 10)
            {
                var tmp = Encoding.ASCII.GetString(Buffer, basebegin, begin - basebegin);
                basebegin = i + 1;

                if (tmp.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                {
                    var m = digitsRegex.Match(tmp);
                    if (m != System.Text.RegularExpressions.Match.Empty)
                    {
                        packetLength = int.Parse(m.Value);
                    }
                }

                if (tmp.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                {
                    var m = digitsRegex.Match(tmp);
                    if (m != System.Text.RegularExpressions.Match.Empty)
                    {
                        packetLength = int.Parse(m.Value);
                    }
                }

                if (tmp.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                {
                    var s = tmp.Split(new[] { ':' });
                    if (s.Length > 1)
                    {
                        contentType = s[1].Trim();
                    }
                }

                // A blank line ends the header only after a length was seen. Without one, result
                // stays false and the scan continues into later bytes.
                result = tmp == "" && packetLength >= 0;
            }
            begin = i;
        }

        if (result)
        {
            StartOffset = begin + 1;
            Count = DataEnd - StartOffset;
        }
        else
        {
            // On failure StartOffset is not moved, so the next call rescans the same header from
            // its first byte. contentType keeps whatever was parsed.
            packetLength = -1;
        }
        
        return result;
    }

    public ByteDataChunk ReadChunk(System.Threading.CancellationToken cancellationToken)
    {
        // Cleared on every call, so BodyLength and ContentType describe the message found during
        // this call.
        packetLength = -1;
        contentType = string.Empty;
        while (!cancellationToken.IsCancellationRequested)
        {
            if (Count >= packetLength && dataAvailable)
            {
                DataChunk.BeginOffset = StartOffset;
                DataChunk.Length = packetLength;
                StartOffset += packetLength;
                Count = DataEnd - StartOffset;
                dataAvailable = false;
                return DataChunk;
            }

            if (Count > RequiredLength && !dataAvailable)
            {
                dataAvailable = TryFindContentLength();
                // A body larger than the whole buffer could never be held at once, so it is
                // rejected.
                if (dataAvailable && packetLength > BufferCapacity)
                {
                    throw new ParsingException("Размер пакета превышает размер буфера: " + packetLength + " > " + BufferCapacity);
                }
            }

            if (!(dataAvailable && Count >= packetLength))
            {
                // When fewer than ChunkSize bytes are free after DataEnd, unread bytes move to the
                // front. For example, StartOffset 900 and Count 100 move bytes 900–999 to 0–99,
                // and DataEnd becomes 100.
                if ((BufferCapacity - DataEnd) < ChunkSize)
                {
                    if (Count != 0 && StartOffset != 0)
                    {
                        if ((Count + StartOffset) <= Buffer.Length)
                        {
                            System.Buffer.BlockCopy(Buffer, StartOffset, Buffer, 0, Count);
                        }
                        else
                        {
                            throw new Exception("Ошибка: " + Count + " + " + StartOffset + " > " + Buffer.Length);
                        }
                    }
                    StartOffset = 0;
                    DataEnd = Count;
                }
                ReadFromStream(ChunkSize);
            }
        }
        return new ByteDataChunk();
    }

    public int BodyLength { get { return packetLength; } }
    public string ContentType { get { return contentType; } }
}
