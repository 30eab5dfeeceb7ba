/*
 * Extracts frames marked off by a start byte marker and an end byte marker from a stream, using
 * the buffer it inherits from FrameReaderBase2. ReadFrame moves between two states: it searches
 * for the start marker, then for the end marker after it. When it finds both, it copies the bytes
 * between them, with or without the markers as Border selects. When a search fails, only a
 * marker-length tail is kept as the search window, so a marker split across two reads is still
 * found; more data is then read in chunks, and the buffer is compacted or grown as needed.
 * ReadFrame returns null if the stream ends before a frame is complete.
 */
using System;
using System.IO;
using MideDor.DevCon.Sanyo.Basic.Parser;
 
public class BoundaryFrameReader : FrameReaderBase2
{
    protected byte[] StartBoundary;
    protected byte[] EndBoundary;
    protected IncomingBorder Border;
    protected bool ExpectingStart;
    protected bool ExpectingEnd;
    protected int StartIndex;
    protected int EndIndex;
 
    public BoundaryFrameReader( Stream source, byte[] startBoundary, byte[] endBoundary, IncomingBorder border )
            : base( source )
    {
        // The probe size is the length of the longer marker; a search only runs while more unread
        // bytes than this are buffered.
        HeaderProbeSize = Math.Max( startBoundary.Length, endBoundary.Length );
        StartBoundary = startBoundary;
        EndBoundary = endBoundary;
        Border = border;
        ExpectingStart = true;
        ExpectingEnd = false;
        StartIndex = -1;
        EndIndex = -1;
    }
 
    public override byte[] ReadFrame()
    {
        byte[] frame = null;
        bool endNotFound = false;
        while ( frame == null )
        {
            if ( ( BytesAvailable > HeaderProbeSize ) )
            {
                if ( ExpectingStart )
                {
                    StartIndex = ByteSearch.IndexOf( FrameBuffer,
                                StartBoundary, ReadOffset, BytesAvailable );
                    if ( ( StartIndex == -1 ) )
                    {
                        // Start not found: only the last StartBoundary.Length bytes are kept as
                        // the window, so a marker cut off at the end of the buffer can still match
                        // after the next read.
                        ReadOffset = ( BytesBuffered - StartBoundary.Length );
                        BytesAvailable = ( BytesBuffered - ReadOffset );
                    }
                    else
                    {
                        // When the start marker ends exactly at the end of the buffered data,
                        // everything before it is dropped by moving the marker to offset 0, which
                        // frees space for the frame body.
                        if ( ( StartIndex + StartBoundary.Length )
                                    == BytesBuffered )
                        {
                            Buffer.BlockCopy( FrameBuffer, StartIndex, FrameBuffer,
                                        0, StartBoundary.Length );
                            StartIndex = 0;
                            BytesBuffered = StartBoundary.Length;
                        }
                        // The end search begins right after the start marker, so the two markers
                        // cannot overlap.
                        ReadOffset = ( StartIndex + StartBoundary.Length );
                        BytesAvailable = ( BytesBuffered - ReadOffset );
                        ExpectingStart = false;
                        ExpectingEnd = true;
                        continue;
                    }
                }
                if ( ExpectingEnd )
                {
                    EndIndex = ByteSearch.IndexOf( FrameBuffer,
                                EndBoundary, ReadOffset, BytesAvailable );
                    if ( ( EndIndex == -1 ) )
                    {
                        // End not found: the frame in progress stays buffered from StartIndex.
                        // Only the search window is narrowed to the tail, and endNotFound tells
                        // the compaction step below where to resume.
                        ReadOffset = ( BytesBuffered - EndBoundary.Length );
                        BytesAvailable = ( BytesBuffered - ReadOffset );
                        endNotFound = true;
                    }
                    else
                    {
                        // The next start search begins at the end marker itself, so when the start
                        // and end markers are identical, one marker can close a frame and open the
                        // next.
                        ReadOffset = EndIndex;
                        BytesAvailable = ( BytesBuffered - ReadOffset );
                        ExpectingStart = true;
                        ExpectingEnd = false;
                        int length;
                        IncomingBorder border = Border;
                        // Example with StartIndex 10, both markers 2 bytes long and EndIndex 50:
                        // NoBorders copies 38 bytes from 12, First copies 40 from 10, Last copies
                        // 40 from 12, and Both copies 42 from 10. An unrecognised Border leaves
                        // frame null, and ReadFrame then returns null.
                        switch ( border )
                        {
                            case IncomingBorder.NoBorders:
                                length = ( EndIndex - ( StartIndex + StartBoundary.Length ) );
                                frame = new byte[ length ];
                                Buffer.BlockCopy( FrameBuffer,
                                            ( StartIndex + StartBoundary.Length ), frame, 0, length );
                                break;
                            case IncomingBorder.First:
                                length = ( EndIndex - StartIndex );
                                frame = new byte[ length ];
                                Buffer.BlockCopy( FrameBuffer, StartIndex, frame, 0,
                                            length );
                                break;
                            case IncomingBorder.Last:
                                length = ( ( EndIndex + EndBoundary.Length )
                                            - ( StartIndex + StartBoundary.Length ) );
                                frame = new byte[ length ];
                                Buffer.BlockCopy( FrameBuffer,
                                            ( StartIndex + StartBoundary.Length ), frame, 0, length );
                                break;
                            case IncomingBorder.Both:
                                length = ( ( EndIndex + EndBoundary.Length )
                                            - StartIndex );
                                frame = new byte[ length ];
                                Buffer.BlockCopy( FrameBuffer, StartIndex, frame, 0,
                                            length );
                                break;
                            default:
                                break;
                        }
                        StartIndex = ( EndIndex = -1 );
                        // This break leaves the while loop, not the switch.
                        break;
                    }
                }
            }
            // Reached when a search failed or too few unread bytes remain. The buffer is compacted
            // if less than one chunk of free space is left, and then more data is read.
            if ( ( BytesAvailable <= HeaderProbeSize ) )
            {
                // A frame in progress that is not yet at offset 0 is shifted to the front. When
                // StartIndex is 0, nothing moves here and FillBuffer grows the buffer instead.
                if ( ( ( StartIndex > 0 )
                            && ( ( BufferCapacity - BytesBuffered )
                                   < ReadChunkSize ) ) )
                {
                    Buffer.BlockCopy( FrameBuffer, StartIndex,
                                FrameBuffer, 0,
                                ( BytesBuffered - StartIndex ) );
                    BytesBuffered -= StartIndex;
                    StartIndex = 0;
                    if ( endNotFound )
                    {
                        ReadOffset = ( BytesBuffered - EndBoundary.Length );
                    }
                    else
                    {
                        // After the shift, the start marker sits at offset 0, so the end search
                        // restarts right after it.
                        ReadOffset = StartBoundary.Length;
                    }
                    BytesAvailable = ( BytesBuffered - ReadOffset );
                    endNotFound = false;
                }
                // With no start marker found yet, only the unread window is kept.
                if ( ( ( StartIndex == -1 )
                            && ( ( BufferCapacity - BytesBuffered )
                                   < ReadChunkSize ) ) )
                {
                    Buffer.BlockCopy( FrameBuffer, ReadOffset,
                                FrameBuffer, 0,
                                ( BytesBuffered - ReadOffset ) );
                    BytesBuffered -= ReadOffset;
                    ReadOffset = 0;
                    BytesAvailable = ( BytesBuffered - ReadOffset );
                }
                // A read of zero or fewer bytes abandons any partial frame and ends the loop.
                if ( FillBuffer( ReadChunkSize ) <= 0 )
                {
                    break;
                }
            }
        }
        return frame;
    }
}
