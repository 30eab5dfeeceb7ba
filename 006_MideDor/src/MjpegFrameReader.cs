/*
 * Reads a stream of parts, each made of CRLF-terminated text header lines followed by a body whose
 * size comes from a Content-Length or DataLen line. ReadSegment alternates between parsing a
 * header with ParseHeader and copying exactly that many body bytes. It keeps bHeaderRecieved and
 * expectedLength between these steps and pulls more data into the shared buffer whenever either
 * step lacks bytes. It returns null when the stream yields nothing more. ExpectedLength and
 * ContentType expose what the last parsed header held.
 */
using System;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

public class MjpegFrameReader : FrameReaderBase
{
    private bool bHeaderRecieved;
    private string contentType;
    private int expectedLength;

    public MjpegFrameReader(Stream s) : base(s)
    {
        // 14 bytes: a header is not parsed until more than this many unread bytes are buffered.
        HeaderProbeLength = "Content-Length".Length;
        bHeaderRecieved = false;
        expectedLength = -1;
        contentType = string.Empty;
    }

    private bool ParseHeader()
    {
        bool result = false;
        int iLastIndex = FrameStart;
        int iFoundIndex = iLastIndex;
        // Scans CRLF-terminated header lines starting at FrameStart; iLastIndex trails i by one
        // so each pair of adjacent bytes is tested for CR LF.
        for (int i = iLastIndex + 1; !result && i < BufferEnd; i++)
        {
            if (Buffer[iLastIndex] == 0x0d && Buffer[i] == 0x0a)
            {
                // The line runs from just after the previous CRLF up to the CR, without the line
                // break.
                string reg = Encoding.ASCII.GetString(Buffer, iFoundIndex, iLastIndex - iFoundIndex);
                iFoundIndex = i + 1;
                reg.ToLower();
                if (reg.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                {
                    // The first run of digits is taken, so "Content-Length: 4521" gives 4521.
                    Match m = Regex.Match(reg, @"\d+");
                    if (m != Match.Empty)
                        expectedLength = ParseFrameLength(m.Value);
                }
                if (reg.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                {
                    Match m = Regex.Match(reg, @"\d+");
                    if (m != Match.Empty)
                        expectedLength = ParseFrameLength(m.Value);
                }
                if (reg.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                {
                    string[] spl = reg.Split(new char[] { ':' });
                    if (spl.Length > 1)
                    {
                        // Only the text between the first colon and any second colon is kept,
                        // trimmed, such as "image/jpeg".
                        contentType = spl[1].Trim();
                    }
                }
                // The header ends at a blank line, but only after a positive length was seen. A
                // blank line before any length, such as the CRLF closing the previous body, is
                // skipped.
                result = reg == "" && expectedLength > 0;
            }
            iLastIndex = i;
        }
        if (result)
        {
            // On success the body starts right after the blank line; on failure the length is
            // reset so a later pass parses the header again from FrameStart.
            FrameStart = iFoundIndex;
            AvailableBytes = BufferEnd - FrameStart;
        }
        else
            expectedLength = -1;

        return result;
    }

    private int ParseFrameLength(string value)
    {
        int len;
        // Lengths that do not fit an int or exceed MaxBufferSize are treated as bad camera data.
        if (!int.TryParse(value, out len) || len > MaxBufferSize)
            throw new IOException("Размер кадра " + value + " б (камера шлёт неверные данные)");
        return len;
    }

    public override byte[] ReadSegment()
    {
        byte[] result = null;
        // Each call starts with no known length or type.
        expectedLength = -1;
        contentType = String.Empty;
        while (result == null)
        {
            // With a parsed header and the whole body buffered, the body is copied out and
            // FrameStart moves past it, leaving any following bytes for the next call.
            if (AvailableBytes >= expectedLength && bHeaderRecieved)
            {
                result = new byte[expectedLength];
                System.Buffer.BlockCopy(Buffer, FrameStart, result, 0, expectedLength);
                FrameStart += expectedLength;
                AvailableBytes = BufferEnd - FrameStart;
                bHeaderRecieved = false;
                return result;
            }

            if (AvailableBytes > HeaderProbeLength && !bHeaderRecieved)
            {
                bHeaderRecieved = ParseHeader();
            }

            // When more data is needed and less than a read chunk of space is free, the unread
            // bytes are moved to offset 0 before reading.
            if (!bHeaderRecieved || AvailableBytes < expectedLength)
            {
                if (BufferCapacity - BufferEnd < ReadChunkSize)
                {
                    if (AvailableBytes != 0 && FrameStart != 0)
                    {
                        if (AvailableBytes + FrameStart <= Buffer.Length)
                            System.Buffer.BlockCopy(Buffer, FrameStart, Buffer, 0, AvailableBytes);
                        else
                            throw new Exception("Ошибка: " + AvailableBytes.ToString() + " + " + FrameStart.ToString() + " > " + Buffer.Length.ToString());
                    }
                    FrameStart = 0;
                    BufferEnd = AvailableBytes;
                }
                // A zero-byte read means the stream has ended, and the call returns null with any
                // partial header or body left in the buffer.
                if (ReadMore(ReadChunkSize) == 0)
                    return null;
            }
        }
        return result;
    }

    public int ExpectedLength => expectedLength;
    public string ContentType => contentType;

}
