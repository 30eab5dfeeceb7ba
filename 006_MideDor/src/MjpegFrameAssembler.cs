using System;
using Gardalor;
using Gardalor.Frames.Video;

/// <summary>
/// Cuts a byte stream of JPEG pictures (MJPEG) that comes in pieces of any size into frames: the bytes are held in
/// readBuffer up to each end marker FF D9, and OnFrameEnd hands the picture from its start marker FF D8 to
/// FrameReceived as a RawMJPEGFrame.
/// </summary>
public class MjpegFrameAssembler
{
    public static readonly byte[] StartMarker = { 0xFF, 0xD8 };

    public static readonly byte[] EndMarker = { 0xFF, 0xD9 };

    // A picture held this long without its end marker is dropped (the size the camera streams' memory manager takes).
    private const int MaxFrameSize = 0x1000000;

    public delegate void FrameHandler(RawMJPEGFrame frame);

    public FrameHandler FrameReceived;

    protected readonly IBytesMemoryManager memoryManager;

    protected byte[] readBuffer = new byte[0x80000];

    /// <summary>The number of bytes held in readBuffer.</summary>
    protected int readPosition;

    public MjpegFrameAssembler(IBytesMemoryManager memoryManager)
    {
        this.memoryManager = memoryManager;
    }

    public void ProcessData(byte[] data, int offset, int length)
    {
        int end = offset + length;
        while (offset < end)
        {
            int stop;
            // The end marker may be cut between two pieces.
            if (readPosition > 0 && readBuffer[readPosition - 1] == EndMarker[0] && data[offset] == EndMarker[1])
            {
                stop = offset + 1;
            }
            else
            {
                int found = ByteSearch.IndexOf(data, EndMarker, offset, end - offset);
                stop = found < 0 ? -1 : found + EndMarker.Length;
            }
            int take = (stop < 0 ? end : stop) - offset;
            Append(data, offset, take);
            offset += take;
            if (stop >= 0)
            {
                OnFrameEnd();
            }
        }
    }

    /// <summary>Drops the bytes held.</summary>
    public void Reset()
    {
        readPosition = 0;
    }

    /// <summary>Called when readBuffer ends with an end marker: gives the picture and drops the bytes held.</summary>
    protected virtual void OnFrameEnd()
    {
        int start = ByteSearch.IndexOf(readBuffer, StartMarker, 0, readPosition);
        FrameHandler handler = FrameReceived;
        if (start >= 0 && handler != null)
        {
            handler(new RawMJPEGFrame(memoryManager.CreateReferencedBytesFrom(readBuffer, start, readPosition - start)));
        }
        readPosition = 0;
    }

    private void Append(byte[] data, int offset, int count)
    {
        if (readPosition + count > MaxFrameSize)
        {
            readPosition = 0;
            if (count > MaxFrameSize)
            {
                offset += count - MaxFrameSize;
                count = MaxFrameSize;
            }
        }
        if (readPosition + count > readBuffer.Length)
        {
            byte[] bigger = new byte[Math.Min(MaxFrameSize, Math.Max(readBuffer.Length * 2, readPosition + count))];
            Buffer.BlockCopy(readBuffer, 0, bigger, 0, readPosition);
            readBuffer = bigger;
        }
        Buffer.BlockCopy(data, offset, readBuffer, readPosition, count);
        readPosition += count;
    }
}
