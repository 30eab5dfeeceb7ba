/// <summary>
/// Byte-pattern search under the name the parsers call it by; the work is ByteArrayExtentions'.
/// </summary>
public static class ByteSearch
{
    public static int IndexOf(byte[] arraySource, byte[] arrayPattern, int startIndex, int count)
        => ByteArrayExtentions.IndexOf(arraySource, arrayPattern, startIndex, count);

    // The name the stream drivers call IndexOf by.
    public static int IndexOf2(byte[] arraySource, byte[] arrayPattern, int startIndex, int count)
        => ByteArrayExtentions.IndexOf(arraySource, arrayPattern, startIndex, count);

    public static int IndexOfUInt24(byte[] arraySource, int startIndex, int count, uint pattern)
        => ByteArrayExtentions.IndexOfUInt24(arraySource, startIndex, count, pattern);

    public static int IndexOfUInt32(byte[] arraySource, int startIndex, int count, uint pattern)
        => ByteArrayExtentions.IndexOfUInt32(arraySource, startIndex, count, pattern);

    public static bool StartsWith(byte[] bytes, int bytesBegin, int bytesLength, byte[] pattern)
        => ByteArrayExtentions.StartsWith(bytes, bytesBegin, bytesLength, pattern);

    public static bool RangeEquals(byte[] first, int firstOffset, int firstCount, byte[] second, int secondOffset, int secondCount)
        => ByteArrayExtentions.ContentEquals(first, firstOffset, firstCount, second, secondOffset, secondCount);

    // The H.264 assemblers' names of IndexOf and RangeEquals.
    public static int IndexOfSequence(byte[] arraySource, byte[] arrayPattern, int startIndex, int count)
        => ByteArrayExtentions.IndexOf(arraySource, arrayPattern, startIndex, count);

    public static bool RegionEquals(byte[] first, int firstOffset, int firstCount, byte[] second, int secondOffset, int secondCount)
        => ByteArrayExtentions.ContentEquals(first, firstOffset, firstCount, second, secondOffset, secondCount);

    public static bool ArrayEquals(byte[] first, byte[] second)
        => ByteArrayExtentions.ContentEquals(first, second);

    public static bool IsZeroed(byte[] array, int offset, int count)
        => ByteArrayExtentions.IsZeroArray(array, offset, count);

    /// <summary>
    /// The MPEG-4 parser's name for ByteSegment (a stretch of a caller's buffer, not a copy: Buffer, Offset, Size): the
    /// parsers queue these until a frame is built.
    /// </summary>
    public class FrameChunk : ByteSegment
    {
        public FrameChunk(byte[] buffer, int offset, int size) : base(buffer, offset, size) { }
    }

    /// <summary>
    /// The drivers' name for ByteArrayExtentions.ByteSegment (a stretch of a buffer: Data, Offset, Count); the drivers'
    /// other names of its members: Array/Buffer/SourceData/Bytes/Memory/NaluData/DataArr/arr/buffer/source = Data,
    /// Pos/Index/NaluDataOffset/DataStart/offset/start = Offset, Length/Size/DataLength/NaluLength/DataLen/count = Count.
    /// </summary>
    public class ByteSegment : ByteArrayExtentions.ByteSegment
    {
        public ByteSegment(byte[] data, int offset, int count) : base(data, offset, count) { }

        public int Length => Count;

        public int Size => Count;

        public byte[] Array => Data;

        public byte[] Buffer => Data;

        public byte[] SourceData => Data;

        public int DataLength => Count;

        public int Pos => Offset;

        public byte[] Bytes => Data;

        public byte[] Memory => Data;

        public int Index => Offset;

        public byte[] NaluData => Data;

        public int NaluDataOffset => Offset;

        public int NaluLength => Count;

        public byte[] DataArr => Data;

        public int DataStart => Offset;

        public int DataLen => Count;

        public byte[] arr => Data;

        public int offset => Offset;

        public int count => Count;

        public byte[] buffer => Data;

        public byte[] source => Data;

        public int start => Offset;
    }

    /// <summary>The H.264 assemblers' name for ByteSegment (a NAL unit's stretch of the buffer).</summary>
    public class NalSegment : ByteSegment
    {
        public NalSegment(byte[] data, int offset, int count) : base(data, offset, count) { }
    }
}
