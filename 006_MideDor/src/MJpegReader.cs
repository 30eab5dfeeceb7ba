/*
 * Cuts a byte stream into frames through one growable buffer that is shared across calls, tracked
 * by ReadPosition (next unread byte), BytesFilled (end of data) and AvailableBytes (their
 * difference). FillBuffer appends stream data after BytesFilled. HeaderFrameReader parses CRLF
 * header lines until a blank line and a known length, then copies that many bytes.
 * BorderFrameReader4 looks for a start marker and then an end marker and copies the span between
 * them as IncomingBorder selects. Both readers search, compact the buffer when its free tail is
 * under ReadChunkSize, and refill. They return null once the stream yields no bytes.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Aviosys.Basic;
using MideDor.DevCon.Aviosys.Basic.Parser;

#region Классы для поиска нужных записей в Stream
public class BufferedFrameReader7
{
    public BufferedFrameReader7(Stream stream)
    {
        SourceStream = stream;

        FrameBuffer = new Byte[BufferCapacity];
        ReadPosition = 0;
        BytesFilled = 0;
        AvailableBytes = 0;
    }

    /// <summary>
    /// Grows the buffer first so the read into the free tail fits. Read may return fewer bytes than
    /// asked; 0 means end of stream, and both readers stop on it.
    /// </summary>
    public int FillBuffer(int _dwReadLen)
    {
        EnsureCapacity(_dwReadLen);

        int dwRead;
        dwRead = SourceStream.Read(FrameBuffer, BytesFilled, _dwReadLen);

        BytesFilled += dwRead;
        AvailableBytes = BytesFilled - ReadPosition;

        return dwRead;
    }

    /// <summary>
    /// Grows by _dwLen at a time until the free tail fits. Example: capacity 262144, filled 200000,
    /// request 102400: free is 62144, so one resize gives 364544 and free 164544. It throws once
    /// capacity already exceeds MaxFrameSize.
    /// </summary>
    public void EnsureCapacity(int _dwLen)
    {
        while (BufferCapacity - BytesFilled < _dwLen)
        {
            if (BufferCapacity > MaxFrameSize) { throw new IOException("Буффер кадров достиг " + BufferCapacity.ToString() + " б (камера шлёт неверные данные)"); }
            Array.Resize(ref FrameBuffer, BufferCapacity + _dwLen);
            BufferCapacity += _dwLen;
        }
    }

    public void EnsureCapacity(byte[] _pBuffer, int _dwOffset, int _dwReseve, int _dwAddLen)
    {
        while (_dwOffset - _dwReseve < _dwAddLen)
        {
            if (_dwOffset > MaxFrameSize) { throw new IOException("Буффер кадров достиг " + _dwOffset.ToString() + " б (камера шлёт неверные данные)"); }
            Array.Resize(ref _pBuffer, _dwOffset + _dwAddLen);
            _dwOffset += _dwAddLen;
        }
    }

    /// <summary>
    /// The base version yields no frame; the readers below override it.
    /// </summary>
    public virtual byte[] ReadFrame()
    {
        return null;
    }

    protected Stream SourceStream;
    protected byte[] FrameBuffer; //Jpeg writing buffer
    protected const int MaxFrameSize = 20971520;
    /// <summary>
    /// A search runs only when more than this many unread bytes exist, so a marker or header name
    /// can fit in the unread range.
    /// </summary>
    protected int SearchThreshold;       //limit of searching point
    /// <summary>
    /// Bytes requested per read, and also the free-tail size below which the buffer is compacted.
    /// </summary>
    protected const int ReadChunkSize = 102400;
    protected int BytesFilled; //The point that Jpeg buffer is end
    protected int AvailableBytes; //The valid buffer size
    protected int ReadPosition;             //current search point
    /// <summary>
    /// Starting size; kept equal to FrameBuffer.Length by EnsureCapacity.
    /// </summary>
    protected int BufferCapacity = 262144;
}

public class HeaderFrameReader : BufferedFrameReader7
{
    /// <summary>
    /// Becomes true once a header block with a length has been parsed, and stays true until its
    /// payload is copied out.
    /// </summary>
    private bool m_bFindData;
    private string m_contentType;
    /// <summary>
    /// -1 means no length is known yet.
    /// </summary>
    private int m_nDataLen;

    public HeaderFrameReader(Stream inStream)
        : base(inStream)
    {
        SearchThreshold = "Content-Length".Length;
        m_bFindData = false;
        m_nDataLen = -1;
        m_contentType = string.Empty;
    }

    /// <summary>
    /// Walks pairs (p, n = p + 1) from ReadPosition looking for CR LF and decodes each line from
    /// nextP to p. Example: "Content-Length: 5\r\n\r\n" has CR at 17, so the line sets length 5 and
    /// nextP 19. The next CR at 19 gives an empty line, which completes the header, and
    /// ReadPosition becomes 21, the first payload byte. Lines such as boundaries match no prefix
    /// and are skipped.
    /// </summary>
    private bool _parseHeader()
    {
        bool headerComplete = false;

        int p = ReadPosition;
        int nextP = p;
        int n = p + 1;
        for (; (headerComplete == false) && (n < BytesFilled); ++n)
        {
            if (FrameBuffer[p] == 0xD && FrameBuffer[n] == 0xA) //if _CR_LF
            {
                string headerLine = Encoding.ASCII.GetString(FrameBuffer, nextP, p - nextP);
                nextP = n + 1;
                headerLine.ToLower();

                // Takes the first digit run on the line; when both this and DataLen occur, the
                // later line wins.
                if (headerLine.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                {
                    Match match = Regex.Match(headerLine, "\\d+");
                    if (match != Match.Empty)
                        m_nDataLen = _parseDataLen(match.Value);
                }

                if (headerLine.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                {
                    Match match = Regex.Match(headerLine, "\\d+");
                    if (match != Match.Empty)
                        m_nDataLen = _parseDataLen(match.Value);
                }

                if (headerLine.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                {
                    // Keeps only the text between the first and second colon.
                    string[] headerParts = headerLine.Split(new char[] { ':' });
                    if (headerParts.Length > 1)
                        m_contentType = headerParts[1].Trim();
                }

                // An empty line ends the header only when a positive length was seen; otherwise
                // scanning goes on, so a zero length never completes a header.
                headerComplete = headerLine == "" && (m_nDataLen > 0);
            }

            p = n;
        }

        // n is already one past the LF here, because the loop increments it before testing
        // headerComplete.
        if (headerComplete) { ReadPosition = n; AvailableBytes = BytesFilled - ReadPosition; }
        else m_nDataLen = -1; //reset.

        return headerComplete;
    }

    /// <summary>
    /// A digit run too long for int fails TryParse and throws like an oversized length.
    /// </summary>
    private static int _parseDataLen(string value)
    {
        int len;
        if (!int.TryParse(value, out len) || len > MaxFrameSize)
            throw new IOException("Длина кадра " + value + " б превышает " + MaxFrameSize.ToString() + " б (камера шлёт неверные данные)");
        return len;
    }

    /// <summary>
    /// Each pass copies the payload if it is fully buffered, otherwise parses a header, otherwise
    /// compacts and refills. A header that is still incomplete leaves ReadPosition unchanged, so it
    /// is rescanned whole after the next read.
    /// </summary>
    public override byte[] ReadFrame()
    {
        byte[] pJpeg = null;
        m_nDataLen = -1;
        m_contentType = string.Empty;
        while (pJpeg == null)
        {
            // The payload starts at ReadPosition because _parseHeader moved it past the blank
            // line.
            if ((AvailableBytes >= m_nDataLen) && m_bFindData == true)
            {
                pJpeg = new byte[m_nDataLen];
                System.Buffer.BlockCopy(FrameBuffer, ReadPosition, pJpeg, 0, m_nDataLen);
                ReadPosition += m_nDataLen; AvailableBytes = BytesFilled - ReadPosition;

                m_bFindData = false;
                return pJpeg;
            }

            if ((AvailableBytes > SearchThreshold) && (m_bFindData == false))
            {
                m_bFindData = _parseHeader();
            }

            // Example of compaction: with 262144 bytes of space, BytesFilled 200000 and
            // ReadPosition 180000, free is 62144, so 20000 unread bytes move to the front and
            // BytesFilled becomes 20000.
            if (m_bFindData == false || AvailableBytes < m_nDataLen)
            {
                //If remain space is smaller than Expanse value then we will rearrange the buffer. 
                if ((FrameBuffer.Length - BytesFilled < ReadChunkSize))
                {
                    //Reset the buffer when it need
                    if (AvailableBytes != 0 && ReadPosition != 0) //when valid buffer does not have a zero
                    {
                        //Reset the point
                        if (AvailableBytes + ReadPosition <= FrameBuffer.Length)
                            System.Buffer.BlockCopy(FrameBuffer, ReadPosition, FrameBuffer, 0, AvailableBytes);
                        else
                            throw new Exception("Ошибка: " + AvailableBytes.ToString() + " + " + ReadPosition.ToString() + " > " + FrameBuffer.Length.ToString());
                    }

                    // With no unread bytes this empties the buffer; with ReadPosition already 0
                    // the data is already at the front.
                    ReadPosition = 0;
                    BytesFilled = AvailableBytes;
                }

                // End of stream drops any partly buffered frame and returns null.
                if (FillBuffer(ReadChunkSize) == 0)
                {
                    return null;
                }
            }
        }

        return pJpeg;
    }

    /// <summary>
    /// Holds -1 until a header length is parsed within the current ReadFrame call, because each
    /// call resets it.
    /// </summary>
    public int PayloadLength
    {
        get
        {
            return m_nDataLen;
        }
    }

    public string ContentType
    {
        get
        {
            return m_contentType;
        }
    }
}

public class BorderFrameReader4 : BufferedFrameReader7
{
    protected byte[] StartMarker;
    protected byte[] EndMarker;

    protected IncomingBorder Border;
    /// <summary>
    /// Exactly one of these is true: the reader waits for a start marker, then for an end marker.
    /// </summary>
    protected bool searchingStart, searchEndTag;
    /// <summary>
    /// startIndex stays -1 while no start marker is held; compaction then keeps only the unread
    /// tail.
    /// </summary>
    protected int startIndex, endIndex;

    public BorderFrameReader4(Stream inStream, byte[] pStartTag, byte[] pEndTag, IncomingBorder _border)
        : base(inStream)
    {
        //Slect big long taggin
        SearchThreshold = Math.Max(pStartTag.Length, pEndTag.Length);
        StartMarker = pStartTag;
        EndMarker = pEndTag;
        Border = _border;

        searchingStart = true;
        searchEndTag = false;
        startIndex = -1;
        endIndex = -1;

    }

    public override byte[] ReadFrame()
    {
        byte[] pJpeg = null;
        bool isResetBufferEnd = false;

        while (pJpeg == null)
        {
            if (AvailableBytes > SearchThreshold)
            {
                if (searchingStart == true)
                {
                    // A result of -1 means not found, as the branch below expects.
                    startIndex = ByteSearch.IndexOf(FrameBuffer, StartMarker, ReadPosition, AvailableBytes);
                    if (startIndex == -1)
                    {
                        // Keeps the last StartMarker.Length bytes unread, so a marker split across
                        // two reads is found after the refill.
                        ReadPosition = BytesFilled - StartMarker.Length;
                        AvailableBytes = BytesFilled - ReadPosition;
                    }
                    else
                    {
                        // When the marker ends exactly at BytesFilled, it is moved to the front so
                        // the buffer restarts with only the marker.
                        if ((startIndex + StartMarker.Length) == BytesFilled)
                        {
                            System.Buffer.BlockCopy(FrameBuffer, startIndex, FrameBuffer, 0, StartMarker.Length);
                            startIndex = 0;
                            BytesFilled = StartMarker.Length;
                        }
                        ReadPosition = startIndex + StartMarker.Length;
                        AvailableBytes = BytesFilled - ReadPosition;
                        searchingStart = false;
                        searchEndTag = true;
                        continue;
                    }
                }

                if (searchEndTag == true)
                {
                    endIndex = ByteSearch.IndexOf(FrameBuffer, EndMarker, ReadPosition, AvailableBytes);

                    if (endIndex == -1)
                    {
                        // The tail is kept for a split end marker; isResetBufferEnd tells
                        // compaction to put ReadPosition back near the end, not after the start
                        // marker.
                        ReadPosition = (BytesFilled - EndMarker.Length);
                        AvailableBytes = BytesFilled - ReadPosition;
                        isResetBufferEnd = true;
                    }
                    else
                    {
                        // ReadPosition stays on endIndex, so the end marker bytes are still unread
                        // when the next start search runs.
                        ReadPosition = endIndex;
                        AvailableBytes = BytesFilled - ReadPosition;
                        searchingStart = true;
                        searchEndTag = false;
                        int nBufferLen;
                        // Example with startIndex 10, endIndex 110 and both markers 2 bytes long:
                        // NoBorders gives 98 bytes from 12, First gives 100 from 10, Last gives
                        // 100 from 12 (the end marker included), and Both gives 102 from 10.
                        switch (Border)
                        {
                            case MideDor.DevCon.Aviosys.Basic.Parser.IncomingBorder.NoBorders:
                                nBufferLen = endIndex - (startIndex + StartMarker.Length);
                                pJpeg = new byte[nBufferLen];
                                System.Buffer.BlockCopy(FrameBuffer, (startIndex + StartMarker.Length), pJpeg, 0, nBufferLen);
                                break;
                            case MideDor.DevCon.Aviosys.Basic.Parser.IncomingBorder.First:
                                nBufferLen = endIndex - startIndex;
                                pJpeg = new byte[nBufferLen];
                                System.Buffer.BlockCopy(FrameBuffer, startIndex, pJpeg, 0, nBufferLen);
                                break;
                            case MideDor.DevCon.Aviosys.Basic.Parser.IncomingBorder.Last:
                                nBufferLen = (endIndex + EndMarker.Length) - (startIndex + StartMarker.Length);
                                pJpeg = new byte[nBufferLen];
                                System.Buffer.BlockCopy(FrameBuffer, (startIndex + StartMarker.Length), pJpeg, 0, nBufferLen);
                                break;

                            case MideDor.DevCon.Aviosys.Basic.Parser.IncomingBorder.Both:
                                nBufferLen = (endIndex + EndMarker.Length) - startIndex;
                                pJpeg = new byte[nBufferLen];
                                System.Buffer.BlockCopy(FrameBuffer, startIndex, pJpeg, 0, nBufferLen);
                                break;
                        }
                        startIndex = endIndex = -1;
                        // Leaves the loop with the frame; the marker state is already reset for
                        // the next call.
                        break;
                    }
                }

            }

            if (AvailableBytes <= SearchThreshold)
            {

                //If remain space is smaller than Expanse value then we will rearrange the buffer. 
                if (startIndex > 0 && (FrameBuffer.Length - BytesFilled < ReadChunkSize))
                {
                    System.Buffer.BlockCopy(FrameBuffer, startIndex, FrameBuffer, 0, BytesFilled - startIndex);
                    BytesFilled = BytesFilled - startIndex;
                    startIndex = 0;
                    if (isResetBufferEnd)
                        ReadPosition = BytesFilled - EndMarker.Length;
                    else
                        ReadPosition = StartMarker.Length;
                    AvailableBytes = BytesFilled - ReadPosition;
                    isResetBufferEnd = false;
                }

                // With no frame started, the consumed bytes are discarded and the unread tail
                // moves to the front.
                if (startIndex == -1 && (FrameBuffer.Length - BytesFilled < ReadChunkSize))
                {
                    //Reset the point
                    System.Buffer.BlockCopy(FrameBuffer, ReadPosition, FrameBuffer, 0, BytesFilled - ReadPosition);
                    BytesFilled = BytesFilled - ReadPosition;
                    ReadPosition = 0;
                    AvailableBytes = BytesFilled - ReadPosition;
                }

                // At end of stream the loop ends and null is returned, losing any partial frame.
                if (FillBuffer(ReadChunkSize) <= 0)
                {
                    break;
                }
            }
        }

        return (pJpeg);
    }


}
#endregion
