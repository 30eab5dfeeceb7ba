/*
 * Splits a stream into frames, each preceded by CRLF-terminated text headers and a blank line,
 * with the body length taken from a Content-Length or DataLen header. ReadFrame parses headers
 * once more than 14 bytes are buffered, refills in 102400-byte chunks, moves unread bytes to the
 * front when free space runs low, and copies out exactly the declared length. The parsed length
 * and type stay readable until the next call.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

public class RtspFrameReader : FrameBuffer2
{
    private bool headerParsed;
    private string contentType;
    private int contentLength;

    public RtspFrameReader(Stream stream) : base(stream)
    {
        MinHeaderBytes = "Content-Length".Length;
        headerParsed = false;
        contentLength = -1;
        contentType = string.Empty;
    }

    /// <summary>
    /// Scans from ReadOffset for CRLF pairs and decodes each line as ASCII. Content-Length or
    /// DataLen (case-insensitive) takes the first digit run, and Content-Type takes the text
    /// between the first and second colon. Success needs a blank line after a positive length, e.g.
    /// 'Content-Length: 5000' then an empty line gives 5000, and ReadOffset then moves past that
    /// blank line. On failure ReadOffset is left alone, so the same bytes are rescanned once more
    /// arrive, and the length is reset to -1.
    /// </summary>
    private bool TryParseHeaders()
    {
        bool found = false;

        int prev = ReadOffset;
        int lineStart = prev;
        for (var i = prev + 1; !found && i < WriteOffset; i++)
        {
            if ((Buffer[prev] == '\r') && (Buffer[i] == '\n'))
            {
                string line = Encoding.ASCII.GetString(Buffer, lineStart, prev - lineStart);
                lineStart = (i + 1);
                if (line.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                {
                    var match = Regex.Match(line, @"\d+");
                    if (match != Match.Empty)
                    {
                        contentLength = int.Parse(match.Value);
                    }
                }
                if (line.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                {
                    var match = Regex.Match(line, @"\d+");
                    if (match != Match.Empty)
                    {
                        contentLength = int.Parse(match.Value);
                    }
                }
                if (line.StartsWith(@"content-type", StringComparison.OrdinalIgnoreCase))
                {
                    var parts = line.Split(':');
                    if (parts.Length > 1)
                    {
                        contentType = parts[1].Trim();
                    }
                }
                found = ((line == "") && (contentLength > 0));
            }
            prev = i;
        }
        if (found)
        {
            ReadOffset = lineStart;
            AvailableBytes = WriteOffset - ReadOffset;
        }
        else
        {
            contentLength = -1;
        }
        return found;
    }

    public override byte[] ReadFrame()
    {
        byte[] frame = null;
        if (!headerParsed)
        {
            contentLength = -1;
            contentType = string.Empty;
        }
        while (frame == null)
        {
            if ((AvailableBytes >= contentLength) && headerParsed)
            {
                frame = new byte[contentLength];
                System.Buffer.BlockCopy(Buffer, ReadOffset, frame, 0, contentLength);
                ReadOffset += contentLength;
                AvailableBytes = WriteOffset - ReadOffset;
                headerParsed = false;
                return frame;
            }
            if ((AvailableBytes > MinHeaderBytes) && !headerParsed)
            {
                headerParsed = TryParseHeaders();
            }
            if (!headerParsed || (AvailableBytes < contentLength))
            {
                // When fewer than 102400 bytes are free, unread bytes are moved to the front:
                // ReadOffset 200000 and WriteOffset 250000 copy 50000 bytes to offset 0 and set
                // WriteOffset to 50000.
                if ((BufferCapacity - WriteOffset) < ReadChunkSize)
                {
                    if ((AvailableBytes != 0) && (ReadOffset != 0))
                    {
                        if ((AvailableBytes + ReadOffset) <= Buffer.Length)
                        {
                            System.Buffer.BlockCopy(Buffer, ReadOffset, Buffer, 0, AvailableBytes);
                        }
                        else
                        {
                            throw new Exception("Ошибка: " + AvailableBytes + " + " + ReadOffset + " > " + Buffer.Length);
                        }
                    }
                    ReadOffset = 0;
                    WriteOffset = AvailableBytes;
                }
                // At end of stream the call returns null, but a parsed header and partial body
                // stay buffered with headerParsed still true, so a later call resumes them.
                if (FillBuffer(ReadChunkSize) == 0)
                {
                    return null;
                }
            }
        }
        return frame;
    }

    public int ContentLength
    {
        get
        {
            return this.contentLength;
        }
    }

    public string ContentType
    {
        get
        {
            return this.contentType;
        }
    }
}
