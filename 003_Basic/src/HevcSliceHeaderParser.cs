/*
 * Reads the leading fields of HEVC picture parameter sets and slice segment headers, and holds
 * short-term reference picture set state. PictureParameterSetParser keeps a copy of a PPS NAL unit
 * and reads its ids and slice-header flags. SliceHeaderParser then reads a slice header: it looks
 * up the PPS by id in one map and the SPS named by that PPS in another, because the PPS flags and
 * the SPS picture size decide which fields are present. Both readers start after the 2-byte NAL
 * header and read fields strictly in bitstream order.
 */
using System.Collections.Generic;
using System.Linq;
using Basic.Parsing.ContentLevel.HEVC;

/// <summary>
/// Holds the slice header fields read by ParseSliceHeader; fields left unread keep their defaults
/// of false or 0.
/// </summary>
internal class HevcSliceHeader {
    public bool IsFirstSliceSegment
    {
        get
        {
            return _isFirstSliceSegment;
        }
        set
        {
            _isFirstSliceSegment = value;
        }
    }
    public bool NoOutputOfPriorPics
    {
        get
        {
            return _noOutputOfPriorPics;
        }
        set
        {
            _noOutputOfPriorPics = value;
        }
    }
    public int PpsId
    {
        get
        {
            return _ppsId;
        }
        set
        {
            _ppsId = value;
        }
    }
    public bool IsDependentSliceSegment
    {
        get
        {
            return _isDependentSliceSegment;
        }
        set
        {
            _isDependentSliceSegment = value;
        }
    }
    public int SliceSegmentAddress
    {
        get
        {
            return _sliceSegmentAddress;
        }
        set
        {
            _sliceSegmentAddress = value;
        }
    }
    public HevcSliceType SliceType
    {
        get
        {
            return _sliceType;
        }
        set
        {
            _sliceType = value;
        }
    }
    private bool _isFirstSliceSegment;
    private bool _noOutputOfPriorPics;
    private int _ppsId;
    private bool _isDependentSliceSegment;
    private int _sliceSegmentAddress;
    private HevcSliceType _sliceType;
}
internal class SliceHeaderParser {
    /// <summary>
    /// Reads fields up to slice_type and stops there, so fields after it are not parsed. A PPS or
    /// SPS id missing from its map is logged through the throttled logger and replaced by the first
    /// map entry; an empty map makes First throw InvalidOperationException.
    /// </summary>
    public static HevcSliceHeader ParseSliceHeader(
        byte[] data,
        int offset,
        int length,
        Dictionary<int, ParameterSetBase> ppsMap,
        Dictionary<int, ParameterSetBase> spsMap,
        RateLimitedLogger log)
    {
        BitstreamContext context = new BitstreamContext();
        BitReader reader = new BitReader(data, offset + 2, length, context) {
            BitPosition = 0
        };
        HevcSliceHeader header = new HevcSliceHeader();
        header.IsFirstSliceSegment = reader.ReadBit() != 0;
        // no_output_of_prior_pics is present only for IRAP and reserved IRAP types, whose type is
        // decoded from the first NAL header byte.
        if (HevcNaluTypeExtensions.IsIrapOrReservedIrap(NaluHeaderDecoder.GetNaluType(data[offset]))) {
            header.NoOutputOfPriorPics = reader.ReadBit() != 0;
        }
        header.PpsId = reader.ReadUnsignedExpGolomb();
        // Ids 0 to 255 are accepted; 256 or more throws HevcRangeException.
        if (header.PpsId >= 256) {
            throw new HevcRangeException(string.Format("PPS id out of range {0}", header.PpsId));
        }
        ParameterSetBase ppsEntry;
        if (!ppsMap.TryGetValue(header.PpsId, out ppsEntry)) {
            log.ThrottledError("PPS Error", "PPS id in frame incorrect. Taking first PPS from map", false);
            ppsEntry = ppsMap.First().Value;
        }
        // These casts throw InvalidCastException if the map holds an entry that is not of the
        // expected subtype.
        PictureParameterSet pps = (PictureParameterSet)ppsEntry;
        ParameterSetBase spsEntry;
        if (!spsMap.TryGetValue(pps.SpsId, out spsEntry)) {
            log.ThrottledError("SPS Error", "SPS id in frame incorrect. Taking first SPS from map", false);
            spsEntry = spsMap.First().Value;
        }
        SequenceParameterSet sps = (SequenceParameterSet)spsEntry;
        // The first slice segment starts at address 0, so the dependent flag and the address are
        // read only for later segments.
        if (!header.IsFirstSliceSegment) {
            if (pps.DependentSlicesEnabled) {
                header.IsDependentSliceSegment = reader.ReadBit() != 0;
            }
            // The address uses ceil(log2(PicSizeInCtbsY)) bits. For 510 CTBs, log2 is about 8.99,
            // giving 9 bits; a one-CTB picture gives 0 bits.
            int addressBits = (int)System.Math.Ceiling(System.Math.Log(sps.PicSizeInCtbsY, 2));
            header.SliceSegmentAddress = reader.ReadBits(addressBits);
        }
        // Dependent segments take their remaining fields from the preceding segment, so SliceType
        // keeps its default for them. First segments never set the dependent flag and always enter
        // this branch.
        if (!header.IsDependentSliceSegment) {
            // The extra bits counted by the PPS carry nothing used here and are read only to
            // advance the reader.
            for (int i = 0; i < pps.NumExtraSliceHeaderBits; i++) {
                reader.ReadBit();
            }
            header.SliceType = (HevcSliceType)reader.ReadUnsignedExpGolomb();
        }
        return header;
    }
}
/// <summary>
/// Base for stored parameter sets. The constructor copies length bytes from offset into a new
/// array, so Data stays intact if the source buffer is reused, and Length always equals
/// Data.Length.
/// </summary>
internal abstract class ParameterSetBase {
    public readonly byte[] Data;
    private readonly int _length;

    public int Length
    {
        get
        {
            return _length;
        }
    }

    protected ParameterSetBase(byte[] data, int offset, int length)
    {
        Data = new byte[length];
        System.Buffer.BlockCopy(data, offset, Data, 0, length);
        _length = length;
    }
}
internal class PictureParameterSet : ParameterSetBase {
    /// <summary>
    /// Exclusive upper bound for PPS ids, matching the 256 checks in both parsers.
    /// </summary>
    public const int MaxPpsId = 256;

    public int PpsId
    {
        get
        {
            return _ppsId;
        }
        set
        {
            _ppsId = value;
        }
    }
    public int SpsId
    {
        get
        {
            return _spsId;
        }
        set
        {
            _spsId = value;
        }
    }
    public bool DependentSlicesEnabled
    {
        get
        {
            return _dependentSlicesEnabled;
        }
        set
        {
            _dependentSlicesEnabled = value;
        }
    }
    public bool OutputFlagPresent
    {
        get
        {
            return _outputFlagPresent;
        }
        set
        {
            _outputFlagPresent = value;
        }
    }
    public int NumExtraSliceHeaderBits
    {
        get
        {
            return _numExtraSliceHeaderBits;
        }
        set
        {
            _numExtraSliceHeaderBits = value;
        }
    }

    private int _ppsId;
    private int _spsId;
    private bool _dependentSlicesEnabled;
    private bool _outputFlagPresent;
    private int _numExtraSliceHeaderBits;

    public PictureParameterSet(byte[] data, int offset, int length) : base(data, offset, length)
    {
    }
}
internal class PictureParameterSetParser {
    /// <summary>
    /// Reads the pps id, the sps id, two flags and the 3-bit extra-bit count, in that order;
    /// reordering these reads would misparse every later field. data and offset point at the NAL
    /// header, which the reader skips.
    /// </summary>
    public static PictureParameterSet ParsePictureParameterSet(byte[] data, int offset, int length)
    {
        BitstreamContext context = new BitstreamContext();
        BitReader reader = new BitReader(data, offset + 2, length, context) {
            BitPosition = 0
        };
        // The base constructor copies the whole NAL unit, header included, before the initializer
        // reads the id.
        PictureParameterSet pps = new PictureParameterSet(data, offset, length) {
            PpsId = reader.ReadUnsignedExpGolomb()
        };
        if (pps.PpsId >= 256) {
            throw new HevcRangeException(string.Format("PPS id out of range {0}", pps.PpsId));
        }
        pps.SpsId = reader.ReadUnsignedExpGolomb();
        // SPS ids 0 to 31 are accepted.
        if (pps.SpsId >= 32) {
            throw new HevcRangeException(string.Format("SPS id out of range {0}", pps.SpsId));
        }
        pps.DependentSlicesEnabled = reader.ReadBit() != 0;
        pps.OutputFlagPresent = reader.ReadBit() != 0;
        pps.NumExtraSliceHeaderBits = reader.ReadBits(3);
        return pps;
    }
}
/// <summary>
/// Holds one short-term reference picture set entry; UsedFlags starts as 32 false values.
/// </summary>
internal class ShortTermRefPicSet {
    public int ReferenceIndex
    {
        get
        {
            return _referenceIndex;
        }
        set
        {
            _referenceIndex = value;
        }
    }
    public bool IsUsedByCurrPic
    {
        get
        {
            return _isUsedByCurrPic;
        }
        set
        {
            _isUsedByCurrPic = value;
        }
    }
    public int DeltaPocValue
    {
        get
        {
            return _deltaPocValue;
        }
        set
        {
            _deltaPocValue = value;
        }
    }
    public bool[] UsedFlags
    {
        get
        {
            return _usedFlags;
        }
        set
        {
            _usedFlags = value;
        }
    }
    public bool InterRefPicSetPrediction
    {
        get
        {
            return _interRefPicSetPrediction;
        }
        set
        {
            _interRefPicSetPrediction = value;
        }
    }
    public bool IsLongTerm
    {
        get
        {
            return _isLongTerm;
        }
        set
        {
            _isLongTerm = value;
        }
    }
    public bool IsSkipped
    {
        get
        {
            return _isSkipped;
        }
        set
        {
            _isSkipped = value;
        }
    }
    public bool IsPresent
    {
        get
        {
            return _isPresent;
        }
        set
        {
            _isPresent = value;
        }
    }
    public int DeltaIndex
    {
        get
        {
            return _deltaIndex;
        }
        set
        {
            _deltaIndex = value;
        }
    }

    private int _referenceIndex;
    private bool _isUsedByCurrPic;
    private int _deltaPocValue;
    private bool[] _usedFlags = new bool[32];
    private bool _interRefPicSetPrediction;
    private bool _isLongTerm;
    private bool _isSkipped;
    private bool _isPresent;
    private int _deltaIndex;
}
/// <summary>
/// Holds the set being decoded, together with per-entry flag arrays and the array of sets.
/// </summary>
internal class ShortTermRefPicSetCollection {
    public ShortTermRefPicSet CurrentSet
    {
        get
        {
            return _currentSet;
        }
        set
        {
            _currentSet = value;
        }
    }
    public bool[] UsedByCurrPicFlags
    {
        get
        {
            return _usedByCurrPicFlags;
        }
        set
        {
            _usedByCurrPicFlags = value;
        }
    }
    public bool[] UseDeltaFlags
    {
        get
        {
            return _useDeltaFlags;
        }
        set
        {
            _useDeltaFlags = value;
        }
    }
    public ShortTermRefPicSet[] ReferenceSets
    {
        get
        {
            return _referenceSets;
        }
        set
        {
            _referenceSets = value;
        }
    }

    private ShortTermRefPicSet _currentSet;
    private bool[] _usedByCurrPicFlags;
    private bool[] _useDeltaFlags;
    private ShortTermRefPicSet[] _referenceSets;

    /// <summary>
    /// All three arrays get count - 1 entries. A count of 1 gives empty arrays, and a count of 0
    /// throws OverflowException for the negative size. ReferenceSets entries stay null until they
    /// are assigned.
    /// </summary>
    public ShortTermRefPicSetCollection(int count)
    {
        CurrentSet = new ShortTermRefPicSet();
        UsedByCurrPicFlags = new bool[count - 1];
        UseDeltaFlags = new bool[count - 1];
        ReferenceSets = new ShortTermRefPicSet[count - 1];
    }       
}
