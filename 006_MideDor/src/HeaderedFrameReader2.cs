/*
 * Reads frames that each follow a text header of CRLF-terminated lines, as in multipart HTTP
 * streams. ReadFrame keeps trying ParseHeader on the unread bytes. ParseHeader takes the payload
 * length from a Content-Length or DataLen line and the type from a Content-Type line, and stops at
 * the first empty line seen after a positive length. The reader then waits until that many bytes
 * follow the header, copies them out and moves ReadOffset past them; when it needs more data, it
 * compacts the buffer and reads another chunk.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
 
public class HeaderedFrameReader2 : FrameReaderBase2
{
    private bool headerParsed;
    private string contentType;
    private int payloadLength;
 
    public HeaderedFrameReader2( Stream source )
            : base( source )
    {
        // 14 bytes: a header is only probed once more than this many unread bytes are buffered.
        HeaderProbeSize = "Content-Length".Length;
        headerParsed = false;
        payloadLength = -1;
        contentType = String.Empty;
    }
 
    private static int ParseLength( string value )
    {
        int length;
        // The regex yields only digits, so TryParse fails only on values beyond the int range;
        // lengths above MaxFrameSize also throw.
        if ( !int.TryParse( value, out length ) || ( length > MaxFrameSize ) )
        {
            throw new IOException( ( "Неверная длина кадра: "
                            + ( value + " б (камера шлёт неверные данные)" ) ) );
        }
        return length;
    }

    private bool ParseHeader()
    {
        bool found = false;
        // prev and pos step through adjacent byte pairs looking for CR LF; each line runs from
        // lineStart up to the CR.
        int prev = ReadOffset;
        int lineStart = prev;
        int pos = ( prev + 1 );
        for (; ( !found && ( pos < BytesBuffered ) ); pos++ )
        {
            if ( ( FrameBuffer[ prev ] == 13 )
                        && ( FrameBuffer[ pos ] == 10 ) )
            {
                string line = Encoding.ASCII.GetString( FrameBuffer, lineStart, prev - lineStart );
                lineStart = pos + 1;
                line.ToLower();
                if ( ( line.StartsWith( "content-length",
                             StringComparison.OrdinalIgnoreCase ) ) )
                {
                    // Takes the first run of digits, for example 4821 from "Content-Length: 4821".
                    Match lengthMatch = Regex.Match( line, @"\d+" );
                    if ( ( lengthMatch != Match.Empty ) )
                    {
                        payloadLength = ParseLength( lengthMatch.Value );
                    }
                }
                if ( ( line.StartsWith( "DataLen", StringComparison.OrdinalIgnoreCase ) ) )
                {
                    Match dataLenMatch = Regex.Match( line, @"\d+" );
                    if ( ( dataLenMatch != Match.Empty ) )
                    {
                        payloadLength = ParseLength( dataLenMatch.Value );
                    }
                }
                if ( ( line.StartsWith( "content-type", StringComparison.OrdinalIgnoreCase ) ) )
                {
                    // Splits on every colon and keeps only the text between the first and second
                    // colon.
                    string[] parts = line.Split( new char[] { ':' } );
                    if ( ( parts.Length > 1 ) )
                    {
                        contentType = parts[ 1 ].Trim();
                    }
                }
                // Blank lines seen before any length, such as those around a boundary line, do not
                // end the header.
                found = ( line == ""
                            && ( payloadLength > 0 ) );
            }
            prev = pos;
        }
        if ( found )
        {
            // pos was incremented once more after the LF, so it points to the first payload byte.
            ReadOffset = pos;
            BytesAvailable = ( BytesBuffered
                        - ReadOffset );
        }
        else
        {
            // On failure ReadOffset is unchanged, so the whole header is scanned again after more
            // data arrives.
            payloadLength = -1;
        }
        return found;
    }
    public override byte[] ReadFrame()
    {
        byte[] frame = null;
        payloadLength = -1;
        contentType = String.Empty;
        while ( frame == null )
        {
            // Once a header is parsed, ReadOffset sits at the start of the payload, which is
            // copied as soon as all of it is buffered.
            if ( ( BytesAvailable >= payloadLength )
                        && headerParsed )
            {
                frame = new byte[ payloadLength ];
                Buffer.BlockCopy( FrameBuffer, ReadOffset, frame, 0,
                            payloadLength );
                ReadOffset += payloadLength;
                BytesAvailable = ( BytesBuffered - ReadOffset );
                headerParsed = false;
                return frame;
            }
            if ( ( BytesAvailable > HeaderProbeSize )
                        && ( headerParsed == false ) )
            {
                headerParsed = ParseHeader();
            }
            if ( ( headerParsed == false )
                        || ( BytesAvailable < payloadLength ) )
            {
                // Compaction happens only when less than one chunk of free space remains: the
                // unread bytes, whether header or partial payload, move to offset 0.
                if ( ( ( BufferCapacity - BytesBuffered )
                            < ReadChunkSize ) )
                {
                    if ( ( ( BytesAvailable != 0 )
                                && ( ReadOffset != 0 ) ) )
                    {
                        if ( ( ( BytesAvailable + ReadOffset )
                                    <= FrameBuffer.Length ) )
                        {
                            Buffer.BlockCopy( FrameBuffer, ReadOffset,
                                        FrameBuffer, 0, BytesAvailable );
                        }
                        else
                        {
                            throw new Exception( ( "Ошибка: "
                                            + ( BytesAvailable + ( " + "
                                                        + ( ReadOffset + ( " > "
                                                                    + ( FrameBuffer.Length + "" ) ) ) ) ) ) );
                        }
                    }
                    ReadOffset = 0;
                    BytesBuffered = BytesAvailable;
                }
                // Zero bytes read means the stream has ended; any partial frame is dropped and
                // null is returned.
                if ( ( FillBuffer( ReadChunkSize ) == 0 ) )
                {
                    return null;
                }
            }
        }
        return frame;
    }
    public int PayloadLength
    {
        get
        {
            return payloadLength;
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
