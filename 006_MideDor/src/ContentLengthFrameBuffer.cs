/*
 * Cuts frames out of a byte stream in which each body follows text header lines ending in CR LF
 * and a blank line. ReadFrame loops: once enough bytes are buffered it runs ParseHeaders, copies
 * out contentLength bytes when all of them are present, and otherwise compacts the buffer and
 * pulls more data through the inherited FillBuffer. headerParsed, contentLength and ReadPosition
 * carry the state between these steps and across calls.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

public class ContentLengthFrameBuffer : StreamFrameBuffer
{
    /// <summary>
    /// True once the current frame's headers are parsed and its body has not yet been returned.
    /// </summary>
    private bool headerParsed;
    private string contentType;
    private int contentLength;

    public ContentLengthFrameBuffer(Stream b) : base(b)
    {
        // More than 14 bytes must be buffered before a header scan is tried.
        this.MinHeaderBytes = "Content-Length".Length;
        this.headerParsed = false;
        this.contentLength = -1;
        this.contentType = string.Empty;
    }

    /// <summary>
    /// Scans from ReadPosition for CR LF pairs and decodes each line as ASCII. For "Content-Length:
    /// 5\r\n\r\nhello", the first line sets the length to 5, the empty line completes the block,
    /// and ReadPosition ends on 'h'. On an incomplete block ReadPosition stays put, so the next
    /// call rescans from the same start.
    /// </summary>
    private bool ParseHeaders()
    {
        bool headersComplete = false;
        int startIndex = this.ReadPosition;
        int lineStart = startIndex;
        int nextIndex = startIndex + 1;
        while (!headersComplete && (nextIndex < this.BytesFilled))
        {
            if ((this.FrameBuffer[startIndex] == 13) && (this.FrameBuffer[nextIndex] == 10))
            {
                string headerLine = Encoding.ASCII.GetString(this.FrameBuffer, lineStart, startIndex - lineStart);
                lineStart = nextIndex + 1;
                if (headerLine.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                {
                    // The first run of digits anywhere in the line is taken as the length;
                    // Content-Length and DataLen are treated alike, and the last one seen wins.
                    Match match = Regex.Match(headerLine, @"\d+");
                    if (match != Match.Empty)
                    {
                        this.contentLength = int.Parse(match.Value);
                    }
                }
                if (headerLine.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                {
                    Match dataLenMatch = Regex.Match(headerLine, @"\d+");
                    if (dataLenMatch != Match.Empty)
                    {
                        this.contentLength = int.Parse(dataLenMatch.Value);
                    }
                }
                if (headerLine.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the text between the first and second colon is kept, so a value
                    // containing a colon is cut at that colon.
                    string[] strArray = headerLine.Split(new char[] { ':' });
                    if (strArray.Length > 1)
                    {
                        this.contentType = strArray[1].Trim();
                    }
                }
                // A blank line ends the block only after a positive length was seen; a blank line
                // before that is passed over.
                headersComplete = (headerLine == "") && (this.contentLength > 0);
            }
            startIndex = nextIndex;
            nextIndex++;
        }
        if (headersComplete)
        {
            this.ReadPosition = nextIndex;
            this.AvailableBytes = this.BytesFilled - this.ReadPosition;
        }
        else
        {
            this.contentLength = -1;
        }
        return headersComplete;
    }

    public override byte[] ReadFrame()
    {
        byte[] dst = null;
        this.contentLength = -1;
        this.contentType = string.Empty;
        while (dst == null)
        {
            // This check runs first so that a body whose headers were parsed on an earlier pass is
            // returned without rescanning.
            if ((this.AvailableBytes >= this.contentLength) && this.headerParsed)
            {
                dst = new byte[this.contentLength];
                Buffer.BlockCopy(this.FrameBuffer, this.ReadPosition, dst, 0, this.contentLength);
                this.ReadPosition += this.contentLength;
                this.AvailableBytes = this.BytesFilled - this.ReadPosition;
                this.headerParsed = false;
                return dst;
            }
            if ((this.AvailableBytes > this.MinHeaderBytes) && !this.headerParsed)
            {
                this.headerParsed = this.ParseHeaders();
            }
            if (!(this.headerParsed && (this.AvailableBytes >= this.contentLength)))
            {
                // When less than 102400 bytes of space are left, the unread bytes move to offset
                // 0, so the buffer grows only when a single frame needs more room.
                if ((this.Capacity - this.BytesFilled) < 0x19000)
                {
                    if ((this.AvailableBytes != 0) && (this.ReadPosition != 0))
                    {
                        if ((this.AvailableBytes + this.ReadPosition) <= this.FrameBuffer.Length)
                        {
                            Buffer.BlockCopy(this.FrameBuffer, this.ReadPosition, this.FrameBuffer, 0, this.AvailableBytes);
                        }
                        else
                        {
                            throw new Exception("Ошибка: " + this.AvailableBytes.ToString() + " + " + this.ReadPosition.ToString() + " > " + this.FrameBuffer.Length.ToString());
                        }
                    }
                    this.ReadPosition = 0;
                    this.BytesFilled = this.AvailableBytes;
                }
                // A zero-byte read means the stream ended, and ReadFrame then returns null.
                if (this.FillBuffer(0x19000) == 0)
                {
                    return null;
                }
            }
        }
        return dst;
    }

    /// <summary>
    /// Stays -1 until a header block with a positive length has been parsed.
    /// </summary>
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
