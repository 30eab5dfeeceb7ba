/*
 * Builds and parses timing data for fragmented media output. SegmentWriter keeps an ordered list
 * of sample segments whose byte ranges must be contiguous. It also keeps a separate queue of
 * pending descriptors, and answers index lookups over the segments: key-frame searches and
 * splitting a flat index into a block number and a position inside a block. TimedMetadataBox and
 * SampleTableBox read their fields from a BoxStream in a constructor and write the same layout
 * back in WriteContent. In each box, the read order, the write order and the Size calculation are
 * driven by the same flags or encoding codes, so all three must change together.
 */
using System;
using System.Collections.Generic;


public class SegmentWriter : AbstractBuffer
{
    /// <summary>
    /// Block size used by SplitOffset. Only the constructor assigns it, and it maps 0 to 10, so it
    /// is never zero.
    /// </summary>
    private uint _maximalRecordsCount;
    /// <summary>
    /// Pending descriptors with their flag, kept apart from the segments; this class only adds to,
    /// counts and reads them by index.
    /// </summary>
    private List<PendingItem> _buffer;
    /// <summary>
    /// Segments in append order. FindFlaggedSegment, GetSegment and SplitOffset all use positions
    /// in this list.
    /// </summary>
    private List<Segment> _payloadBuffer;

    public const uint DefaultBlockSize = 10;

    public SegmentWriter()
        : this(10)
    {
    }

    public SegmentWriter(uint maximalCount)
    {
        _payloadBuffer = new List<Segment>();
        _buffer = new List<PendingItem>();
        // Zero becomes 10, the same value as DefaultBlockSize, so SplitOffset never divides by
        // zero.
        _maximalRecordsCount = maximalCount == 0 ? 10 : maximalCount;
    }

    /// <summary>
    /// Enforces that each segment starts exactly where the previous one ends. The first segment is
    /// accepted with any offset, including 0.
    /// </summary>
    public virtual void AppendSegment(BoxStream stream, UInt64 timeStamp, UInt32 rawSampleSize, UInt32 frameIndex, UInt32 encodingFrameIndex, UInt64 offset, UInt32 size, bool isKeyFrame)
    {
        if (_payloadBuffer.Count > 0)
        {
            var prevItem = _payloadBuffer[_payloadBuffer.Count - 1];
            // Offset 0 means "continue after the previous segment": a previous segment at Offset
            // 100 with Size 50 gives offset 150. This needs the previous size to be known, hence
            // the zero-size check.
            if (offset == 0)
            {
                if (prevItem.Size == 0)
                {
                    throw new Exception("INVALID_PARAMETERS");
                }
                offset = prevItem.Offset + prevItem.Size;
            }
            else if (prevItem.Size == 0)
            {
                // The previous size is unknown, so the new explicit offset determines it: previous
                // at 100 and new at 160 gives Size 60. The offset must be strictly greater so that
                // the size is positive.
                if (offset <= prevItem.Offset)
                {
                    throw new Exception("INVALID_PARAMETERS");
                }
                prevItem.Size = (uint)(offset - prevItem.Offset);
            }
            else if (offset != (prevItem.Offset + prevItem.Size))
            {
                // Both ends are known, so any gap or overlap is rejected: previous 100 plus 50
                // accepts only offset 150.
                throw new Exception("INVALID_PARAMETERS");
            }
        }
        // The casts are unchecked, so a timeStamp above long.MaxValue or a rawSampleSize above
        // int.MaxValue becomes negative.
        _payloadBuffer.Add(new Segment(stream, (long)timeStamp, (int)rawSampleSize, frameIndex, encodingFrameIndex, offset, size, isKeyFrame));
    }

    public virtual void Enqueue(DescriptorProvider descriptor)
    {
        // Without an explicit flag, items are queued with true.
        Enqueue(descriptor, true);
    }

    public virtual void Enqueue(DescriptorProvider descriptor, bool flush)
    {
        _buffer.Add(new PendingItem(descriptor, flush));
    }

    /// <summary>
    /// Searches for a key frame starting at maximalIndex itself. Going backward it moves toward 0;
    /// going forward it moves toward the end of the list.
    /// </summary>
    public override uint FindFlaggedSegment(uint maximalIndex, bool searchBackward)
    {
        if (searchBackward)
        {
            // maximalIndex must be below SegmentCount or the list indexer throws. If no key frame
            // is found the result is 0, which looks the same as a key frame at index 0.
            for (var seekIndex = (int)maximalIndex; seekIndex >= 0; --seekIndex)
            {
                if (_payloadBuffer[seekIndex].IsKeyFrame)
                {
                    return (uint)seekIndex;
                }
            }
            return 0;
        }

        var size = (uint)(_payloadBuffer.Count);
        for (uint seekIndex = maximalIndex; seekIndex < size; ++seekIndex)
        {
            if (_payloadBuffer[(int)seekIndex].IsKeyFrame)
            {
                return seekIndex;
            }
        }
        // Returns SegmentCount, which is not a valid index, when no key frame lies at or after
        // maximalIndex. A start at or past the end returns it straight away.
        return (uint)_payloadBuffer.Count;
    }

    public override Segment GetSegment(int index)
    {
        return _payloadBuffer[index];
    }

    public override void SplitOffset(uint timeSeekInfoIndex, out uint chunkedTransferIndex, out uint frameIndex)
    {
        chunkedTransferIndex = 0;
        frameIndex = 0;

        // The index must name an existing segment, not just fall inside some block.
        if ((long)timeSeekInfoIndex >= _payloadBuffer.Count)
        {
            throw new Exception("OUT_OF_RANGE");
        }

        // The constructor never leaves the block size at zero, so this guard only matters if that
        // field is assigned elsewhere.
        if (_maximalRecordsCount == 0)
        {
            throw new Exception("INVALID_STATE");
        }

        // With a block size of 10, index 23 gives block 2 and position 3.
        chunkedTransferIndex = timeSeekInfoIndex / _maximalRecordsCount;
        frameIndex = timeSeekInfoIndex % _maximalRecordsCount;
    }


    public override DescriptorProvider GetPendingPayload(int index)
    {
        // An out-of-range index returns null instead of throwing. A stored null descriptor also
        // returns null, so callers cannot tell the two cases apart.
        try
        {
            return _buffer[index].Payload;
        }
        catch
        {
            return null;
        }
    }

    public override UInt32 ConvertToStreamerChunkIndex(UInt64 index)
    {
        // Not available on this writer; any call throws.
        throw new NotSupportedException();
    }

    public override int SegmentCount
    {
        get { return _payloadBuffer.Count; }
    }

    public override int PendingCount
    {
        get { return _buffer.Count; }
    }

    private class PendingItem
    {
        private bool _flush;
        private DescriptorProvider _descriptor;

        public PendingItem(DescriptorProvider descriptor, bool flush)
        {
            this.Payload = descriptor;
            // Deferred holds the flush argument exactly as it was passed to Enqueue.
            this.Deferred = flush;
        }

        public bool Deferred
        {
            get { return _flush; }
            set { _flush = value; }
        }

        public DescriptorProvider Payload
        {
            get { return _descriptor; }
            set { _descriptor = value; }
        }
    }
}

/// <summary>
/// Holds a mandatory Origin followed by up to five optional values. Each optional value is present
/// only when its flag bit is set. In the stream the order is LargeValue, B, C, D, E, which is not
/// the numeric order of the flag bits (B 0x02, C 0x08, D 0x10, E 0x20).
/// </summary>
public class TimedMetadataBox : FullBox
{
    public const uint FlagLargeValue = 0x01;
    public const uint FlagValueC = 0x08;
    public const uint FlagValueE = 0x20;
    public const uint FlagValueD = 0x10;
    public const uint FlagExtended = 0x00010000;
    public const uint FlagValueB = 0x02;

    private UInt64 _largeValue;
    private UInt32 _valueC;
    private UInt32 _valueE;
    private UInt32 _valueD;
    private UInt32 _valueB;
    private UInt32 _origin;

    public TimedMetadataBox(uint size, BoxStream stream)
        : base(size, Mp4BoxTypes.TrackFragmentHeaderType, 0ul, stream)
    {
        // Fields are read in the same order WriteContent writes them. A value whose flag is clear
        // is not read and stays 0.
        this.Origin = stream.ReadUInt32();
        if ((this.Flags & FlagLargeValue) != 0)
        {
            this.LargeValue = stream.ReadUInt64();
        }

        if ((this.Flags & FlagValueB) != 0)
        {
            this.ValueB = stream.ReadUInt32();
        }

        if ((this.Flags & FlagValueC) != 0)
        {
            this.ValueC = stream.ReadUInt32();
        }

        if ((this.Flags & FlagValueD) != 0)
        {
            this.ValueD = stream.ReadUInt32();
        }

        if ((this.Flags & FlagValueE) != 0)
        {
            this.ValueE = stream.ReadUInt32();
        }
    }

    /// <summary>
    /// Size starts at 16 and grows by 8 for LargeValue and by 4 for each other flagged value. Flags
    /// 0x03 give 16 + 8 + 4 = 28; flags 0x3B set all five and give 40.
    /// </summary>
    public TimedMetadataBox(UInt32 flags, UInt32 origin, UInt64 largeValue, UInt32 valueB, UInt32 valueC, UInt32 valueD, UInt32 valueE)
        : base(16u, Mp4BoxTypes.TrackFragmentHeaderType, 0ul, 0u, flags)
    {
        this.Origin = origin;
        // All values are kept, but only those whose flag bit is set are counted in Size or
        // written.
        this.LargeValue = largeValue;
        this.ValueB = valueB;
        this.ValueC = valueC;
        this.ValueD = valueD;
        this.ValueE = valueE;
        if ((this.Flags & FlagLargeValue) != 0)
        {
            this.Size = this.Size + 8u;
        }
        if ((this.Flags & FlagValueB) != 0)
        {
            this.Size = this.Size + 4u;
        }
        if ((this.Flags & FlagValueC) != 0)
        {
            this.Size = this.Size + 4u;
        }
        if ((this.Flags & FlagValueD) != 0)
        {
            this.Size = this.Size + 4u;
        }
        if ((this.Flags & FlagValueE) != 0)
        {
            this.Size = this.Size + 4u;
        }
    }

    public override void WriteContent(BoxStream stream)
    {
        // This order must match the reading constructor and the Size sums, or a written box will
        // not parse back.
        stream.WriteUInt32(this.Origin);
        if ((this.Flags & FlagLargeValue) != 0)
        {
            stream.WriteUInt64(this.LargeValue);
        }

        if ((this.Flags & FlagValueB) != 0)
        {
            stream.WriteUInt32(this.ValueB);
        }

        if ((this.Flags & FlagValueC) != 0)
        {
            stream.WriteUInt32(this.ValueC);
        }

        if ((this.Flags & FlagValueD) != 0)
        {
            stream.WriteUInt32(this.ValueD);
        }

        if ((this.Flags & FlagValueE) != 0)
        {
            stream.WriteUInt32(this.ValueE);
        }
    }

    public UInt64 LargeValue
    {
        get { return _largeValue; }
        private set { _largeValue = value; }
    }

    public UInt32 ValueC
    {
        get { return _valueC; }
        private set { _valueC = value; }
    }

    public UInt32 ValueE
    {
        get { return _valueE; }
        private set { _valueE = value; }
    }

    public UInt32 ValueD
    {
        get { return _valueD; }
        private set { _valueD = value; }
    }

    public UInt32 ValueB
    {
        get { return _valueB; }
        private set { _valueB = value; }
    }

    public UInt32 Origin
    {
        get { return _origin; }
        private set { _origin = value; }
    }
}

/// <summary>
/// Holds a table of timing records. Time and Origin are 64-bit in version 1 and 32-bit otherwise,
/// and the three trailing fields each use 1 to 4 bytes, chosen by 2-bit codes in a packed word.
/// </summary>
public class SampleTableBox : FullBox
{
    /// <summary>
    /// Stored in bits 6 to 31 of the packed word, so only its low 26 bits survive writing.
    /// </summary>
    public int LeadingBits;
    private List<TimingRecord> _samples;
    private byte _thirdEncoding;
    private byte _firstEncoding;
    private byte _secondEncoding;
    private uint _origin;

    /// <summary>
    /// New boxes use version 1 and code 3 (4 bytes) for all three fields, with a base Size of 24
    /// and no records. Size then grows as samples are added.
    /// </summary>
    public SampleTableBox(uint origin)
        : base(24u, Mp4BoxTypes.TrackFragmentRandomAccessType, 0ul, 1u, 0u)
    {
        Origin = origin;
        LeadingBits = 0;
        FirstEncoding = 3;
        SecondEncoding = 3;
        ThirdEncoding = 3;
        Samples = new List<TimingRecord>();
    }

    public SampleTableBox(uint size, BoxStream data)
        : base(size, Mp4BoxTypes.TrackFragmentRandomAccessType, 0ul, data)
    {
        Origin = data.ReadUInt32();
        var combinedParams = data.ReadUInt32();
        // Packed word layout: bits 6–31 are LeadingBits, bits 4–5 the first code, bits 2–3 the
        // second and bits 0–1 the third. The mask removes bits that the signed shift extends. For
        // example, 0xE7 gives LeadingBits 3 and codes 2, 1 and 3.
        LeadingBits = ((int)combinedParams >> 6) & ((1 << 26) - 1);
        FirstEncoding = (byte)(combinedParams >> 4 & (3));
        SecondEncoding = (byte)(combinedParams >> 2 & (3));
        ThirdEncoding = (byte)(combinedParams & (3));

        var recordCount = data.ReadUInt32();
        // Code n means n + 1 bytes. Version 0 with codes 2, 1 and 3 gives 3 + 2 + 4 + 8 = 17 bytes
        // per record.
        var recordSize = (ulong)(FirstEncoding + 1 + (SecondEncoding + 1) +
                                 (ThirdEncoding + 1) +
                                 2 * ((Version == 1) ? 8 : 4));
        // The arithmetic is done in ulong so a large record count cannot overflow and slip past
        // the check. A declared size too small for that many records is rejected before any record
        // is read.
        if ((ulong)size < 24ul + (ulong)recordCount * recordSize)
        {
            throw new Exception("OUT_OF_RANGE");
        }
        Samples = new List<TimingRecord>();
        for (int i = 0; i < (long)recordCount; ++i)
        {
            var record = new TimingRecord();
            if (Version == 1)
            {
                record.Time = data.ReadUInt64();
                record.Origin = data.ReadUInt64();
            }
            else
            {
                record.Time = data.ReadUInt32();
                record.Origin = data.ReadUInt32();
            }
            // The codes are 2-bit values, so these four cases cover every parsed value.
            switch (FirstEncoding)
            {
                case 0:
                    record.Scale = data.ReadUInt8();
                    break;
                case 1:
                    record.Scale = data.ReadUInt16();
                    break;
                case 2:
                    record.Scale = data.ReadUInt24();
                    break;
                case 3:
                    record.Scale = data.ReadUInt32();
                    break;
            }

            switch (SecondEncoding)
            {
                case 0:
                    record.Span = data.ReadUInt8();
                    break;
                case 1:
                    record.Span = data.ReadUInt16();
                    break;
                case 2:
                    record.Span = data.ReadUInt24();
                    break;
                case 3:
                    record.Span = data.ReadUInt32();
                    break;
            }
            switch (ThirdEncoding)
            {
                case 0:
                    record.Rate = data.ReadUInt8();
                    break;
                case 1:
                    record.Rate = data.ReadUInt16();
                    break;
                case 2:
                    record.Rate = data.ReadUInt24();
                    break;
                case 3:
                    record.Rate = data.ReadUInt32();
                    break;
            }
            Samples.Add(record);
        }
    }

    public override void WriteContent(BoxStream data)
    {
        data.WriteUInt32(Origin);
        // Shifting left by 6 drops any LeadingBits above the low 26.
        var combinedParams = (uint)LeadingBits << 6;
        combinedParams |= (uint)FirstEncoding << 4;
        combinedParams |= (uint)SecondEncoding << 2;
        combinedParams |= (uint)ThirdEncoding;
        data.WriteUInt32(combinedParams);
        data.WriteUInt32((uint)SampleCount);
        for (int i = 0; i < Samples.Count; ++i)
        {
            var record = Samples[i];
            if (Version == 1u)
            {
                data.WriteUInt64(record.Time);
                data.WriteUInt64(record.Origin);
            }
            else
            {
                // Version 0 keeps only the low 32 bits of Time and Origin.
                data.WriteUInt32((UInt32)record.Time);
                data.WriteUInt32((UInt32)record.Origin);

            }
            // A narrower code casts the value down, so high bits that do not fit the chosen width
            // are lost.
            switch (FirstEncoding)
            {
                case 0:
                    data.WriteUInt8((byte)record.Scale);
                    break;
                case 1:
                    data.WriteUInt16((ushort)record.Scale);
                    break;
                case 2:
                    data.WriteUInt24(record.Scale);
                    break;
                case 3:
                    data.WriteUInt32(record.Scale);
                    break;
            }
            switch (SecondEncoding)
            {
                case 0:
                    data.WriteUInt8((byte)record.Span);
                    break;
                case 1:
                    data.WriteUInt16((ushort)record.Span);
                    break;
                case 2:
                    data.WriteUInt24(record.Span);
                    break;
                case 3:
                    data.WriteUInt32(record.Span);
                    break;
            }
            switch (ThirdEncoding)
            {
                case 0:
                    data.WriteUInt8((byte)record.Rate);
                    break;
                case 1:
                    data.WriteUInt16((ushort)record.Rate);
                    break;
                case 2:
                    data.WriteUInt24(record.Rate);
                    break;
                case 3:
                    data.WriteUInt32(record.Rate);
                    break;
            }
        }
    }

    public List<TimingRecord> Samples
    {
        get { return _samples; }
        private set { _samples = value; }
    }

    public byte ThirdEncoding
    {
        get
        {
            return _thirdEncoding;
        }
        private set
        {
            _thirdEncoding = value;
        }
    }

    public byte FirstEncoding
    {
        get
        {
            return _firstEncoding;
        }
        private set
        {
            _firstEncoding = value;
        }
    }

    public byte SecondEncoding
    {
        get
        {
            return _secondEncoding;
        }
        private set
        {
            _secondEncoding = value;
        }
    }

    public int SampleCount
    {
        get { return Samples.Count; }
    }

    public override uint Size
    {
        get
        {
            // Record bytes are added only while the base length is still the bare 24. Once
            // Size has been set to something else, that value is returned unchanged.
            if (base.Size == (uint)24 &&
                Samples != null && Samples.Count > 0)
            {
                // With version 1 and all codes 3, each record is 28 bytes, so 2 samples give 24 +
                // 56 = 80. An empty list leaves the result at 24.
                var recordSize = FirstEncoding + 1 + (SecondEncoding + 1) +
                       (ThirdEncoding + 1) +
                       2 * ((Version == 1) ? 8 : 4);
                return base.Size + (uint)(Samples.Count * recordSize);
            }
            return base.Size;
        }
        protected set
        {
            // Setting any value other than 24 stops the getter from adding record bytes.
            base.Size = value;
        }
    }

    public uint Origin
    {
        get { return _origin; }
        private set { _origin = value; }
    }
}
