/*
 * Reads frames that each start with a text header of CRLF-ended lines giving the body length as
 * Content-Length or DataLen, and optionally a Content-Type. ReadFrame waits until more than
 * HeaderScanThreshold bytes are unread, then calls ParseHeader. When the header is complete,
 * ReadPosition sits at the body start and headerParsed is true. ReadFrame then waits for
 * contentLength bytes, copies them out and clears headerParsed. In between, it compacts
 * FrameBuffer and calls FillBuffer, and it returns null when the stream yields nothing.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MideDor.DevCon.Caldabex;
using MideDor.DevCon.Caldabex.Basic.Parser;

public class ContentLengthFrameReader3 : 
    FrameReader
{
    private bool headerParsed;

    private string contentType;

    private int contentLength;

    public ContentLengthFrameReader3(Stream stream) : 
            base(stream)
    {
        // The threshold is 14, the length of "Content-Length", so a header scan needs at least 15
        // unread bytes.
        HeaderScanThreshold = "Content-Length".Length;
        headerParsed = false;
        contentLength = -1;
        contentType = string.Empty;
    }

    private bool ParseHeader()
    {
        bool headerComplete = false;
        int previous = ReadPosition;
        int lineStart = previous;
        int index;
        // previous trails index by one byte, so a line ends where previous holds CR (13) and index
        // holds LF (10).
        for (index = (previous + 1); (!(headerComplete 
                    || (index >= FilledLength))); index = (index + 1))
        {
            if (((FrameBuffer[previous] != 13) 
                        || (FrameBuffer[index] != 10)))
            {
                previous = index;
                continue;
            }
            // The text excludes the CR. lineStart then moves past the LF.
            string line = System.Text.Encoding.ASCII.GetString(FrameBuffer, lineStart, (previous - lineStart));
            lineStart = (index + 1);
            if (line.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
            {
                // The first run of digits anywhere in the line is taken. A run too large for Int32
                // makes Int32.Parse throw.
                System.Text.RegularExpressions.Match lengthMatch = System.Text.RegularExpressions.Regex.Match(line, "\\d+");
                if (!ReferenceEquals(lengthMatch, Match.Empty))
                {
                    contentLength = Int32.Parse(lengthMatch.Value);
                }
            }

            // A DataLen line also sets contentLength. When both lines are present, the later one
            // wins.
            if (line.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
            {
                System.Text.RegularExpressions.Match dataLenMatch = System.Text.RegularExpressions.Regex.Match(line, "\\d+");
                if (!ReferenceEquals(dataLenMatch, Match.Empty))
                {
                    contentLength = Int32.Parse(dataLenMatch.Value);
                }
            }

            if (line.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
            {
                // Only the text between the first and second colon is kept, so "Content-Type: a:b"
                // yields "a".
                string[] parts = System.Text.RegularExpressions.Regex.Split(line, ":");
                if ((parts.Length > 1))
                {
                    contentType = parts[1].Trim();
                }
            }

            // An empty line ends the header only after a positive length has been read. An earlier
            // empty line, or a length of 0, does not stop the scan.
            headerComplete = ((line == string.Empty) 
                        && (contentLength > 0));
            previous = index;
        }


        if (headerComplete)
        {
            // index now points one past the LF of the empty line, which is the first body byte.
            ReadPosition = index;
            Available = (FilledLength - ReadPosition);
        }
        else
        {
            // ReadPosition is left unchanged, so the next call rescans the whole header from its
            // start.
            contentLength = -1;
        }

        return headerComplete;
    }

    public override byte[] ReadFrame()
    {
        byte[] frame = null;
        contentLength = -1;
        contentType = string.Empty;
        while (ReferenceEquals(frame, null))
        {
            // The body check comes first, so once a header is parsed no further header scan
            // happens until the body has been copied out.
            if ((Available >= contentLength 
                        && headerParsed))
            {
                frame = new byte[contentLength];
                System.Buffer.BlockCopy(FrameBuffer, ReadPosition, frame, 0, contentLength);
                ReadPosition = ReadPosition + contentLength;
                Available = FilledLength - ReadPosition;
                headerParsed = false;
                return frame;
            }
            else if ((Available > HeaderScanThreshold 
                        && !headerParsed))
            {
                headerParsed = ParseHeader();
            }


            if ((!headerParsed 
                        || (Available < contentLength)))
            {
                // Compaction happens only when free space is below ReadChunkSize, which is 102400
                // bytes.
                if (((BufferSize - FilledLength) 
                            < ReadChunkSize))
                {
                    if (((Available != 0) 
                                && (ReadPosition != 0)))
                    {
                        if ((Available + ReadPosition <= FrameBuffer.Length))
                        {
                            System.Buffer.BlockCopy(FrameBuffer, ReadPosition, FrameBuffer, 0, Available);
                        }
                        else
                        {
                            throw new System.Exception("Ошибка: " 
                                            + Available.ToString() 
                                            + " + " 
                                            + ReadPosition.ToString() 
                                            + " > " 
                                            + FrameBuffer.Length.ToString());
                        }
                    }

                    // After the shift, the unread bytes start at offset 0. When Available is 0,
                    // this only resets the offsets.
                    ReadPosition = 0;
                    FilledLength = Available;
                }

                if (FillBuffer(ReadChunkSize) == 0)
                {
                    return null;
                }
            }
        }

        return frame;
    }

    /// <summary>
    /// This holds -1 until a header completes and is reset to -1 at the start of each ReadFrame
    /// call.
    /// </summary>
    public int ContentLength
    {
        get
        {
            return contentLength;
        }
    }

    public string ContentType
    {
        get
        {
            return contentType;
        }
    }
}
