/// <summary>
/// Holds one parsed picture parameter set. The base class keeps its own copy of the raw NAL unit
/// bytes, and the parser fills in the fields it reads from those bytes.
/// PictureParameterSetParser.ParseParameterSet copies the bytes first and then reads the ids and
/// flags in bitstream order, so the fields describe the copied payload. An out-of-range id stops
/// parsing with ValueOutOfRangeException, and no object is returned.
/// </summary>
internal abstract class ParameterSetBase
{
    protected ParameterSetBase(byte[] data, int offset, int length)
    {
        // The bytes are copied, so the payload is unaffected when the caller later changes or
        // reuses its buffer.
        Payload = new byte[length];
        System.Buffer.BlockCopy(data, offset, Payload, 0, length);
        _payloadSize = length;
    }
    public readonly byte[] Payload;
    readonly int _payloadSize;
    public int PayloadSize => _payloadSize;
}

/// <summary>
/// Picture Parameter Set (PPS)
/// </summary>
internal class PictureParameterSet : ParameterSetBase
{
    public const int MaxPpsCount = 256;

    public PictureParameterSet(byte[] data, int offset, int length) : base(data, offset, length) { }

    public int PpsId {
        get => _ppsId;
        set { _ppsId = value; }
    }

    public int SpsId {
        get => _spsId;
        set { _spsId = value; }
    }

    public bool DependentSliceSegmentsEnabled {
        get { return _dependentSliceSegmentsEnabled; }
        set { _dependentSliceSegmentsEnabled = value; }
    }

    public bool OutputFlagPresent {
        get { return _outputFlagPresent; }
        set { _outputFlagPresent = value; }
    }

    public int NumExtraSliceHeaderBits {
        get => _numExtraSliceHeaderBits;
        set { _numExtraSliceHeaderBits = value; }
    }

    #region Fields

    private int _ppsId;
    private int _spsId;
    private bool _dependentSliceSegmentsEnabled;
    private bool _outputFlagPresent;
    private int _numExtraSliceHeaderBits; // num_extra_slice_header_bits

    #endregion Fields
}

internal class PictureParameterSetParser
{
    public static PictureParameterSet ParseParameterSet(
        byte[] data, int offset, int length)
    {
        var skipper = new PatternSkipper();
        // Reading begins two bytes after offset, past the two-byte HEVC NAL unit header, so the
        // first field read is the PPS id.
        var reader = new BitReader(data, offset + 2, length, skipper) { BitPosition = 0 };
        var pps = new PictureParameterSet(data, offset, length);

        pps.PpsId = (int)reader.ReadUnsignedExpGolomb(); // pps_pic_parameter_set_id
        if (pps.PpsId >= PictureParameterSet.MaxPpsCount) {
            throw new ValueOutOfRangeException(
                string.Format("PPS id out of range {0}", pps.PpsId));
        }

        pps.SpsId = (int)reader.ReadUnsignedExpGolomb(); // pps_seq_parameter_set_id
        if (pps.SpsId >= 32) {
            throw new ValueOutOfRangeException(
                string.Format("SPS id out of range {0}", pps.SpsId));
        }

        pps.DependentSliceSegmentsEnabled = reader.ReadBit() != 0; // dependent_slice_segments_enabled_flag
        pps.OutputFlagPresent = reader.ReadBit() != 0; // output_flag_present_flag
        // This is a three-bit field, so the value is 0..7. The slice header parser skips this many
        // reserved bits.
        pps.NumExtraSliceHeaderBits = reader.ReadBits(3); // num_extra_slice_header_bits

        return pps;
    }
}
