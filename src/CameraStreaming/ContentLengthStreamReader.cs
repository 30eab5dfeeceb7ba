/*
 * Splits a byte stream into messages, each made of CRLF-terminated text header lines, a blank
 * line, then a body whose size comes from a Content-Length or DataLen header. ReadMessageBody
 * loops over the base-class buffer: it returns the body once enough bytes are pending, otherwise
 * parses the header, otherwise compacts the buffer and reads more. readOffset, dataLength and
 * pendingBytes are shared between both methods. GetContentLength and GetContentType report the
 * last message's header after ReadMessageBody returns and before the next call resets them.
 */
using System;
using System.Text.RegularExpressions;

namespace CameraStreaming
{
    public class ContentLengthStreamReader : StreamMessageReader
    {
        private  bool headerParsed;

        private  string contentType;

        private  int contentLength;
        public ContentLengthStreamReader(System.IO.Stream stream) : base(stream)
        {
            // ReadMessageBody won't try a header until more bytes than this are pending.
            this.minimumHeaderLength = "Content-Length".Length;
            this.headerParsed = false;
            this.contentLength = -1;
            this.contentType = string.Empty;
        }

        private  bool ParseHeader()
        {
            bool res = false;
            int offset = this.readOffset;
            int lineStart = offset;
            int num = offset + 1;
            // offset and num walk as an adjacent pair, so a CR at offset followed by LF at num
            // ends a line.
            while (!res && num < this.dataLength)
            {

                if (this.buffer[offset] == 13 && this.buffer[num] == 10)
                {
                    string line = System.Text.Encoding.ASCII.GetString(this.buffer, lineStart, offset - lineStart);
                    lineStart = num + 1;
                    line.ToLower();
                    if (line.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                    {
                        // The first run of digits on the line is taken as the length, so
                        // "Content-Length: 5" gives 5.
                        Match match = Regex.Match(line, "\\d+");
                        if (match != Match.Empty)
                        {
                            this.contentLength = int.Parse(match.Value);
                        }
                    }

                    if (line.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                    {
                        Match match = Regex.Match(line, "\\d+");
                        if (match != Match.Empty)
                        {
                            this.contentLength = int.Parse(match.Value);
                        }
                    }
                    if (line.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the text between the first and second colon is kept as the type.
                        string[] pair = line.Split(new char[]{ ':'});
                        if (pair.Length > 1)
                        {
                            this.contentType = pair[1].Trim();
                        }
                    }
                    // A blank line ends the header only once a positive length is known; an
                    // earlier blank line is skipped and scanning continues.
                    res = (line == "" && this.contentLength > 0);
                }
                offset = num;
                num++;
            }
            if (res)
            {
                // num is the LF of the blank line's CRLF, so for "Content-Length: 5\r\n\r\nhello"
                // the body starts at the 'h'.
                this.readOffset = num;
                this.pendingBytes = this.dataLength - this.readOffset;
            }
            else
            {
                // readOffset is left untouched on failure, so the next attempt rescans the same
                // header once more data arrives.
                this.contentLength = -1;
            }
            return res;
        }

        public override byte[] ReadMessageBody()
        {
            byte[] res = null;
            this.contentLength = -1;
            this.contentType = string.Empty;
            while (res == null)
            {
                // Copies the body out and leaves readOffset at the start of the next message.
                if (this.pendingBytes >= this.contentLength && this.headerParsed)
                {
                    res = new byte[this.contentLength];
                    System.Buffer.BlockCopy(this.buffer, this.readOffset, res, 0, this.contentLength);
                    this.readOffset += this.contentLength;
                    this.pendingBytes = this.dataLength - this.readOffset;
                    this.headerParsed = false;
                    return res;
                }
                if (this.pendingBytes > this.minimumHeaderLength && !this.headerParsed)
                {
                    this.headerParsed = this.ParseHeader();
                }
                if (!this.headerParsed || this.pendingBytes < this.contentLength)
                {
                    // Unread bytes are moved to the buffer front only when under 102400 bytes of
                    // space remain.
                    if (this.bufferSize - this.dataLength < 102400)
                    {
                        if (this.pendingBytes != 0 && this.readOffset != 0)
                        {

                            if (this.pendingBytes + this.readOffset <= buffer.Length)
                            {
                                System.Buffer.BlockCopy(this.buffer, this.readOffset, this.buffer, 0, this.pendingBytes);
                            }
                            else
                            {
                                throw new Exception("Mistake: " + this.pendingBytes.ToString() + " + " + this.readOffset.ToString() + " > " + this.buffer.Length.ToString());
                            }

                        }
                        this.readOffset = 0;
                        this.dataLength = this.pendingBytes;
                    }
                    // A zero-byte read ends the stream and yields null instead of a partial
                    // message.
                    int num = this.ReadFromStream(102400);
                    if (num == 0)
                    {
                        return null;
                    }
                }
            }
            return res;
        }

        public int GetContentLength()
        {
            return this.contentLength;
        }

        public string GetContentType()
        {
            return this.contentType;
        }
    }
}
