/*
 * Reads length-prefixed parts, such as those of a multipart HTTP stream. Text header lines ending
 * in CR LF give the body length in Content-Length or DataLen, a blank line ends the header, and
 * that many following bytes form one frame. ReadFrame loops between copying a complete body,
 * parsing a header with ParseHeader once enough bytes are buffered, and compacting and refilling
 * the shared buffer. After a frame is returned, FrameLength and ContentType report that part's
 * values.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

public class MultipartFrameReader6 : BufferedFrameReader4
{
    protected bool HeaderParsed;
    protected string ContentTypeValue;
    protected int ContentLength;

    public MultipartFrameReader6(Stream stream) : base(stream)
    {
        MinHeaderScanLength = "Content-Length".Length;
        HeaderParsed = false;
        ContentLength = -1;
        ContentTypeValue = string.Empty;
    }

    /// <summary>
    /// Scans from FrameStart with i on the previous byte and k on the current one, cutting a line
    /// at each CR LF pair. The header ends at the first blank line seen once a positive length has
    /// been read. For "Content-Type: image/jpeg\r\nContent-Length: 5120\r\n\r\n" this gives 5120,
    /// "image/jpeg", and FrameStart just past the final LF. Earlier lines, such as a boundary, are
    /// passed over.
    /// </summary>
    protected virtual bool ParseHeader()
    {
        bool headerFound = false;
        int i = FrameStart;
        int j = i, k;
        for (k = i + 1; !headerFound && k < BufferLength; k++)
        {
            if (Buffer[i] == '\r' && Buffer[k] == '\n')
            { 
                string line = Encoding.ASCII.GetString(Buffer, j, i - j);
                j = k + 1;
                line.ToLower();
                if (line.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                {
                    // The first run of digits is taken; a value beyond int range makes int.Parse
                    // throw.
                    Match match = Regex.Match(line, "\\d+");
                    if (match != Match.Empty)
                    {
                        ContentLength = int.Parse(match.Value);
                    }
                }
                if (line.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                {
                    Match match = Regex.Match(line, "\\d+");
                    if (match != Match.Empty)
                    {
                        ContentLength = int.Parse(match.Value);
                    }
                }

                if (line.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                {
                    string[] parts = line.Split(':');
                    if (parts.Length > 1)
                    {
                        ContentTypeValue = parts[1].Trim();
                    }
                }

                headerFound = (line == "" && ContentLength > 0);
            }
            i = k;
        }
        if (headerFound)
        {
            FrameStart = k;
            AvailableBytes = BufferLength - FrameStart;
        }
        else
        {
            // Without a full header FrameStart stays where it was, so the same bytes are rescanned
            // after more data arrives.
            ContentLength = -1;
        }
        return headerFound;
    }

    public override byte[] ReadFrame()
    {
        byte[] frame = null;
        ContentLength = -1;
        ContentTypeValue = string.Empty;
        while (frame == null)
        {
            if (AvailableBytes >= ContentLength && HeaderParsed)
            {
                frame = new byte[ContentLength];
                System.Buffer.BlockCopy(Buffer, FrameStart, frame, 0, ContentLength);
                FrameStart += ContentLength;
                AvailableBytes = BufferLength - FrameStart;
                HeaderParsed = false;
                return frame;
            }
            if (AvailableBytes > MinHeaderScanLength && !HeaderParsed)
            {
                HeaderParsed = ParseHeader();
            }
            if (!HeaderParsed || AvailableBytes < ContentLength)
            {
                if (BufferCapacity - BufferLength < ReadChunkSize)
                {
                    // Unread bytes are moved to the front only when there are some and they are
                    // not already there. A partial header moves too and is rescanned from 0.
                    if (AvailableBytes != 0 && FrameStart != 0)
                    {
                        if (AvailableBytes + FrameStart <= Buffer.Length)
                        {
                            System.Buffer.BlockCopy(Buffer, FrameStart, Buffer, 0, AvailableBytes);
                        }
                        else
                        {
                            throw new Exception("Ошибка: " +
                                    AvailableBytes.ToString() + " + " +
                                    FrameStart.ToString() + " > " +
                                    Buffer.Length.ToString());
                        }
                    }
                    FrameStart = 0;
                    BufferLength = AvailableBytes;
                }
                // Zero bytes read means end of stream, and ReadFrame returns null.
                if (FillBuffer(ReadChunkSize) == 0)
                {
                    return null;
                }
            }
        }
        return frame;
    }

    
    public int FrameLength
    {
        get
        {
            return ContentLength;
        }
    }

    public string ContentType
    {
        get
        {
            return ContentTypeValue;
        }
    }
}
