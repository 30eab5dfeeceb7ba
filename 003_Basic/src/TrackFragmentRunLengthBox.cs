/*
 * Parses and builds a track run box. The box holds a sample count, an optional data offset,
 * optional first-sample flags, and then up to four 32-bit values per sample, each present only
 * when its flag bit is set. The reading constructor checks the count against the box length before
 * it creates the samples. The building constructor starts with an empty list that callers fill
 * through Samples. The Size override then adds the per-sample bytes to the fixed part.
 * TrackRunSample holds one sample's four values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Basic.Parsing.ContentLevel;

public class TrackFragmentRunLengthBox : Box
{
    /// <summary>
    /// Bits tested against the box's Flags: the low two select optional header fields, and bits
    /// 0x100 to 0x800 select per-sample fields.
    /// </summary>
    public const uint DataOffsetPresentFlag = 0x00000001;
    public const uint FirstSampleFlagsPresent = 0x00000004;
    public const uint SampleDurationPresentFlag = 0x00000100;
    public const uint SampleSizePresentFlag = 0x00000200;
    public const uint SampleFlagsPresentFlag = 0x00000400;
    public const uint SampleCompositionTimeOffsetPresentFlag = 0x00000800;

    int _i32DataOffset;
    List<TrackRunSample> _oTrackRunSamples;
    uint _u32FirstSampleFlags;  

    public TrackFragmentRunLengthBox
    (
        uint u32ChildLength,
        BoxStream oReadStream
    )
        : base
        (
            u32ChildLength,
            BoxType.TrackRunBox,
            0,
            oReadStream
        )
    {            
        uint u32SampleCount = oReadStream.ReadUInt32();

        if (0 != (Flags & DataOffsetPresentFlag))
        {
            // Read unsigned and cast, so stored values above int.MaxValue become negative offsets.
            _i32DataOffset = (int)oReadStream.ReadUInt32();
        }

        if (0 != (Flags & FirstSampleFlagsPresent))
        {
            _u32FirstSampleFlags = oReadStream.ReadUInt32();
        }

        // 16 is the 12-byte header plus the 4-byte sample count.
        ulong u64FixedLength = 16;
        if (0 != (Flags & DataOffsetPresentFlag))
        {
            u64FixedLength += 4;
        }
        if (0 != (Flags & FirstSampleFlagsPresent))
        {
            u64FixedLength += 4;
        }

        // Bytes per sample; for example, the duration and size flags together give 8.
        ulong u64SampleLength = 0;
        if (0 != (Flags & SampleDurationPresentFlag))
        {
            u64SampleLength += 4;
        }
        if (0 != (Flags & SampleSizePresentFlag))
        {
            u64SampleLength += 4;
        }
        if (0 != (Flags & SampleFlagsPresentFlag))
        {
            u64SampleLength += 4;
        }
        if (0 != (Flags & SampleCompositionTimeOffsetPresentFlag))
        {
            u64SampleLength += 4;
        }

        // Rejects a count too large for a List index, or samples that would overrun the box. The
        // sum is done in ulong so the product cannot wrap. Example: a fixed part of 20 and 8 bytes
        // per sample with a length of 100 allows 10 samples; an 11th needs 108 and throws.
        if (u32SampleCount > int.MaxValue ||
            (u64SampleLength > 0 && (ulong)u32ChildLength < u64FixedLength + (ulong)u32SampleCount * u64SampleLength))
        {
            throw new Exception("FAILURE");
        }

        // Capacity is preset only when per-sample fields exist, since only then has the check
        // above bounded the count.
        _oTrackRunSamples = new List<TrackRunSample>(u64SampleLength > 0 ? (int) u32SampleCount : 0);

        for (int i = 0; i < (int) u32SampleCount; i++)
        {
            // An entry is added for each sample even when no fields are present; absent fields
            // stay 0.
            _oTrackRunSamples.Add(new TrackRunSample());

            if (0 != (Flags & SampleDurationPresentFlag))
            {
                _oTrackRunSamples[i].Duration = oReadStream.ReadUInt32();
            }

            if (0 != (Flags & SampleSizePresentFlag))
            {
                _oTrackRunSamples[i].Size = oReadStream.ReadUInt32();
            }

            if (0 != (Flags & SampleFlagsPresentFlag))
            {
                _oTrackRunSamples[i].Flags = oReadStream.ReadUInt32();
            }

            if (0 != (Flags & SampleCompositionTimeOffsetPresentFlag))
            {
                _oTrackRunSamples[i].CompositionTimeOffset = oReadStream.ReadUInt32();
            }
        }
    }

    /// <summary>
    /// Builds an empty run: 16 bytes plus 4 for each optional header field, so both flags give 24.
    /// Samples added later are counted by the Size override rather than stored here.
    /// </summary>
    public TrackFragmentRunLengthBox
    (
        uint u32Flags,
        int i32DataOffset,
        uint u32FirstSampleFlags
    )
        : base
        (
            16,
            BoxType.TrackRunBox,
            0,
            0,
            u32Flags
        )
    {
        DataOffset = i32DataOffset;
        FirstSampleFlags = u32FirstSampleFlags;

        if (0 != (Flags & DataOffsetPresentFlag))
        {
            // Grows the stored size so it equals the fixed part that the Size override compares
            // against.
            Size = Size + 4;
        }

        if (0 != (Flags & FirstSampleFlagsPresent))
        {
            Size = Size + 4;
        }

        _oTrackRunSamples = new List<TrackRunSample>();
    }

    public override void Write(BoxStream oWriteStream)
    {
        // The count comes from the live list, so samples added after construction are written.
        oWriteStream.WriteUInt32((uint)_oTrackRunSamples.Count);

        if (0 != (Flags & DataOffsetPresentFlag))
        {
            oWriteStream.WriteUInt32((uint)_i32DataOffset);
        }

        if (0 != (Flags & FirstSampleFlagsPresent))
        {
            oWriteStream.WriteUInt32(_u32FirstSampleFlags);
        }

        // Per-sample field order must match the reading constructor: duration, size, flags,
        // composition offset.
        for (int i = 0; i < _oTrackRunSamples.Count; i++)
        {
            if (0 != (Flags & SampleDurationPresentFlag))
            {
                oWriteStream.WriteUInt32(_oTrackRunSamples[i].Duration);
            }

            if (0 != (Flags & SampleSizePresentFlag))
            {
                oWriteStream.WriteUInt32(_oTrackRunSamples[i].Size);
            }

            if (0 != (Flags & SampleFlagsPresentFlag))
            {
                oWriteStream.WriteUInt32(_oTrackRunSamples[i].Flags);
            }

                if (0 != (Flags & SampleCompositionTimeOffsetPresentFlag))
                {
                    oWriteStream.WriteUInt32(_oTrackRunSamples[i].CompositionTimeOffset);
                }
        }
    }

    public int DataOffset
    {
        get { return _i32DataOffset; }
        private set { _i32DataOffset = value; }
    }

    public uint FirstSampleFlags
    {
        get { return _u32FirstSampleFlags; }
        private set { _u32FirstSampleFlags = value; }
    }

    public int SampleCount
    {
        get
        {
            return _oTrackRunSamples.Count;
        }
    }

    /// <summary>
    /// Returns the live list; adding to it changes both SampleCount and what Write emits.
    /// </summary>
    public List<TrackRunSample> Samples
    {
        get
        {
            return _oTrackRunSamples;
        }
        private set
        {
            _oTrackRunSamples = value;
        }
    }

    /// <summary>
    /// Reported size: the stored size, plus the per-sample bytes when the stored size covers only
    /// the fixed part.
    /// </summary>
    public override uint Size
    {
        get
        {
            uint u32FixedLen = 16;
            if (0 != (Flags & DataOffsetPresentFlag))
            {
                u32FixedLen += 4;
            }
            if (0 != (Flags & FirstSampleFlagsPresent))
            {
                u32FixedLen += 4;
            }

            // A stored size larger than the fixed part is returned unchanged. A parsed run with
            // per-sample fields has one, because the length check forces it to cover all samples.
            // Example: flags 0x301 with 3 samples gives a fixed part of 20 and 2 fields, so 20 + 3
            // * 2 * 4 = 44.
            if (base.Size == u32FixedLen && _oTrackRunSamples != null && _oTrackRunSamples.Count > 0)
            {
                int i32SampleLen = 0;
                if (0 != (Flags & SampleDurationPresentFlag))
                {
                    i32SampleLen++;
                }
                if (0 != (Flags & SampleSizePresentFlag))
                {
                    i32SampleLen++;
                }
                if (0 != (Flags & SampleFlagsPresentFlag))
                {
                    i32SampleLen++;
                }
                if (0 != (Flags & SampleCompositionTimeOffsetPresentFlag))
                {
                    i32SampleLen++;
                }

                // Fields were counted, not bytes, hence the factor 4.
                return (base.Size + (uint)_oTrackRunSamples.Count * (uint)i32SampleLen * 4);
            }
            return base.Size;
        }

        // Protected so the building constructor can add the optional header fields.
        protected set
        {
            base.Size = value;
        }
    }
}

/// <summary>
/// One sample's values. Setters are public so callers can fill samples of a built run. A value is
/// read and written only when the run has the matching flag.
/// </summary>
public class TrackRunSample
{
    uint _sampleDuration;
    uint _sampleSize;
    uint _sampleFlags;
    uint _sampleCompositionTimeOffset;

    public TrackRunSample()
    {
    }

    /// <summary>
    /// Arguments are in duration, size, flags, offset order, which differs from the field order in
    /// which this constructor assigns them.
    /// </summary>
    public TrackRunSample(uint u32SampleDuration, uint u32SampleSize, uint u32SampleFlags, uint u32SampleTimeOffset)
    {
        Duration = u32SampleDuration;
        Size = u32SampleSize;
        Flags = u32SampleFlags;
        CompositionTimeOffset = u32SampleTimeOffset;
    }

    public uint Flags
    {
        get
        {
            return _sampleFlags;
        }
        set
        {
            _sampleFlags = value;
        }
    }

    public uint Duration
    {
        get
        {
            return _sampleDuration;
        }
        set
        {
            _sampleDuration = value;
        }
    }

    public uint Size
    {
        get
        {
            return _sampleSize;
        }
        set
        {
            _sampleSize = value;
        }
    }

    public uint CompositionTimeOffset
    {
        get
        {
            return _sampleCompositionTimeOffset;
        }
        set
        {
            _sampleCompositionTimeOffset = value;
        }
    }
}
