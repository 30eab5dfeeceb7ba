using System;

/// <summary>
/// Base of the buffers that collect media segments (each a byte range of one frame, with its
/// timing and key-frame mark) and the descriptors waiting to be written with them.
/// </summary>
public abstract class AbstractBuffer
{
    public abstract uint FindFlaggedSegment(uint maximalIndex, bool searchBackward);

    public abstract Segment GetSegment(int index);

    public abstract void SplitOffset(uint timeSeekInfoIndex, out uint chunkedTransferIndex, out uint frameIndex);

    public abstract DescriptorProvider GetPendingPayload(int index);

    public abstract UInt32 ConvertToStreamerChunkIndex(UInt64 index);

    public abstract int SegmentCount { get; }

    public abstract int PendingCount { get; }

    /// <summary>
    /// One frame's byte range in the stream. A Size of 0 means the end is not known yet.
    /// </summary>
    public class Segment
    {
        public Segment(BoxStream stream, long timeStamp, int rawSampleSize, uint frameIndex, uint encodingFrameIndex, ulong offset, uint size, bool isKeyFrame)
        {
            Stream = stream;
            TimeStamp = timeStamp;
            RawSampleSize = rawSampleSize;
            FrameIndex = frameIndex;
            EncodingFrameIndex = encodingFrameIndex;
            Offset = offset;
            Size = size;
            IsKeyFrame = isKeyFrame;
        }

        public BoxStream Stream { get; private set; }

        public long TimeStamp { get; private set; }

        public int RawSampleSize { get; private set; }

        public uint FrameIndex { get; private set; }

        public uint EncodingFrameIndex { get; private set; }

        public ulong Offset { get; private set; }

        public uint Size { get; set; }

        public bool IsKeyFrame { get; private set; }
    }

    /// <summary>
    /// A descriptor queued to be written along with the segments.
    /// </summary>
    public abstract class DescriptorProvider
    {
    }
}
