/*
 * Treats each chunk read from the stream as one whole frame: ReadFrame calls FillBuffer for up to
 * ReadChunkSize bytes, copies out everything filled and empties the buffer. It returns null when
 * the read yields no bytes.
 */
using System;
using System.IO;

public class RemainderFrameReader : 
    FrameReader
{
    public RemainderFrameReader(Stream stream) :
            base(stream)
    {
    }

    public override byte[] ReadFrame()
    {
        if (FillBuffer(ReadChunkSize) == 0)
        {
            return null;
        }

        // ReadPosition is always 0 here because every call resets it, so the copy takes exactly
        // the chunk just read.
        var frame = new byte[FilledLength];
        System.Buffer.BlockCopy(FrameBuffer, ReadPosition, frame, 0, FilledLength);
        ReadPosition = 0;
        FilledLength = 0;
        Available = FilledLength - ReadPosition;

        return frame;
    }
}
