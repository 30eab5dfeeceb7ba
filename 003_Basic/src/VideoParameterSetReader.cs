/*
 * Parses a second kind of parameter set from a byte range into the VideoParameterSet field holder.
 * The parse starts two bytes past the given offset, as the sequence reader does. It checks two
 * fixed reserved patterns, reads the layer counts, and passes the shared BitReader to
 * ProfileTierLevelReader for the profile, tier and level part. It then consumes the sublayer
 * ordering values and stops, leaving any later fields unread. Reserved-bit mismatches throw a
 * plain Exception rather than ValueOutOfRangeException.
 */
using System;
class VideoParameterSet : ParameterSetBase
{
    public const int CheckValue = 16;

    private int _videoParameterSetId;
    private int _reservedThreeBits;
    private int _maxLayers;
    private int _maxSubLayers;
    private bool _baseLayerInternalFlag;
    private int _reservedFfff16Bits;
    private ProfileTierLevelSet _scalingListData;
    private bool _subLayerOrderingInfoPresentFlag;

    public int VideoParameterSetId { get { return _videoParameterSetId; } set { _videoParameterSetId = value; } }
    public int ReservedThreeBits { get { return _reservedThreeBits; } set { _reservedThreeBits = value; } }
    public int MaxLayers { get { return _maxLayers; } set { _maxLayers = value; } }
    public int MaxSubLayers { get { return _maxSubLayers; } set { _maxSubLayers = value; } }
    public bool BaseLayerInternalFlag { get { return _baseLayerInternalFlag; } set { _baseLayerInternalFlag = value; } }
    public int ReservedFfff16Bits { get { return _reservedFfff16Bits; } set { _reservedFfff16Bits = value; } }
    public ProfileTierLevelSet ScalingListData { get { return _scalingListData; } set { _scalingListData = value; } }
    public bool SubLayerOrderingInfoPresentFlag { get { return _subLayerOrderingInfoPresentFlag; } set { _subLayerOrderingInfoPresentFlag = value; } }
    public VideoParameterSet(byte[] data, int offset, int length) : base(data, offset, length) { }
};
class VideoParameterSetReader
{
    public static VideoParameterSet Parse(byte[] data, int offset, int length)
    {
        PatternSkipper skipper = new PatternSkipper();
        // The bit reader starts two bytes after offset, while the stored set keeps the original
        // offset and length.
        BitReader reader = new BitReader(data, offset + 2, length, skipper)
        {
            BitPosition = 0
        };
        VideoParameterSet p = new VideoParameterSet(data, offset, length);
        p.VideoParameterSetId = reader.ReadBits(4);
        // These two bits must both be set; any other value aborts the parse before further fields
        // are read.
        p.ReservedThreeBits = reader.ReadBits(2);  // reserved_three_2bits
        if (p.ReservedThreeBits != 3)
        {
            throw new Exception("Reserved three bits not equal to 3");
        }
        p.MaxLayers = reader.ReadBits(6) + 1; // vps_max_layers_minus1
        // The count is read as 3 bits plus one, giving 1 to 8; unlike the sequence reader, no
        // upper limit is checked here.
        p.MaxSubLayers = reader.ReadBits(3) + 1; // vps_max_sub_layers_minus1
        p.BaseLayerInternalFlag = reader.ReadBit() != 0; //vps_temporal_id_nesting_flag
        p.ReservedFfff16Bits = reader.ReadBits(16);  // vps_reserved_0xffff_16bits
        // The 16 bits must all be ones, that is 65535; any other value aborts the parse.
        if (p.ReservedFfff16Bits != 65535)
        {
            throw new Exception("Reserved 0xffff bits not equal to 0xffff");
        }
        ProfileTierLevelReader profileTierLevelReader = new ProfileTierLevelReader(reader);
        p.ScalingListData = profileTierLevelReader.ReadSubLayers(p.MaxSubLayers);
        // When the flag is clear, the loop reads only the last sublayer's three values; when set,
        // it reads three values for every sublayer. All of them are discarded.
        p.SubLayerOrderingInfoPresentFlag = reader.ReadBit() != 0;
        // Skipping other details
        for (int i = p.SubLayerOrderingInfoPresentFlag ? 0 : p.MaxSubLayers - 1; i < p.MaxSubLayers; i++)
        {
            reader.ReadUnsignedExpGolomb();  // vps_max_dec_pic_buffering_minus1
            reader.ReadUnsignedExpGolomb();  // vps_num_reorder_pics
            reader.ReadUnsignedExpGolomb();  // vps_max_latency_increase_plus1
        }
        // The returned object holds only the fields read above, and the bit reader is dropped
        // along with any bits left after the loop.
        return p;
    }
};
