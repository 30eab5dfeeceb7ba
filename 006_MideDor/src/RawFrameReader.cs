/*
 * Treats each chunk read from the stream as one frame. ReadFrame reads up to one chunk, returns a
 * copy of all buffered bytes and empties the buffer, or returns null when the stream has ended.
 */
using System;
using System.IO;
 
public class RawFrameReader : FrameReaderBase2
{
    public RawFrameReader( Stream source )
            : base( source )
    {
    }
 
    public override byte[] ReadFrame()
    {
        if ( ( FillBuffer( ReadChunkSize ) == 0 ) )
        {
            return null;
        }
        byte[] frame = new byte[ BytesBuffered ];
        Buffer.BlockCopy( FrameBuffer, ReadOffset,
                    frame, 0, BytesBuffered );
        ReadOffset = 0;
        BytesBuffered = 0;
        BytesAvailable = ( BytesBuffered - ReadOffset );
        return frame;
    }
}
