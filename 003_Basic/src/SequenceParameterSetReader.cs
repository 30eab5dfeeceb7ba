/// <summary>
/// Parses a parameter set from a byte range into the SequenceParameterSet field holder.
/// SequenceParameterSetReader.Parse opens a BitReader two bytes past the given offset and reads
/// fields strictly in bitstream order. It hands the profile, tier and level part to
/// ProfileTierLevelReader over the same reader, and rejects out-of-range values with
/// ValueOutOfRangeException. It reads and discards per-sublayer ordering values, and finally
/// derives the picture size in coding tree blocks from the width, height and block-size fields.
/// </summary>
class SequenceParameterSet : ParameterSetBase
{
    /// <summary>
    /// Used with &gt;= at parse time, so accepted ids are 0 to 15.
    /// </summary>
    public const int MaxSequenceParameterSetId = 16;
    /// <summary>
    /// Also serves as the upper limit for Log2MaxPicOrderCntLsb. The id itself comes from 4 bits,
    /// so it can never exceed 15.
    /// </summary>
    public const int MaxVideoParameterSetId = 16;
    /// <summary>
    /// Upper bound on the combined log2 block size; the lower bound of 4 is written inline in
    /// Parse.
    /// </summary>
    public const int MaxCtbLog2Size = 6;
    /// <summary>
    /// MaxSubLayers is read as 3 bits plus one, giving 1 to 8, so only the value 8 is rejected.
    /// </summary>
    public const int MaxSubLayersCount = 7;

    private int _videoParameterSetId;
    private int _maxSubLayers;
    private bool _temporalIdNestingFlag;
    /// <summary>
    /// Holds the ProfileTierLevelSet returned by ReadSubLayers.
    /// </summary>
    private ProfileTierLevelSet _scalingListData;
    private int _sequenceParameterSetId;
    private int _chromaFormatIdc;
    private bool _separateColourPlaneFlag;
    private int _picWidthInLumaSamples;
    private int _picHeightInLumaSamples;
    private bool _conformanceWindowFlag;
    private int _confWindowLeftOffset;
    private int _confWindowRightOffset;
    private int _confWindowTopOffset;
    private int _confWindowBottomOffset;
    private int _bitDepthLuma;
    private int _bitDepthChroma;
    private int _log2MaxPicOrderCntLsb;
    private bool _subLayerOrderingInfoPresentFlag;
    private int _log2MinCodingBlockSize;
    private int _log2DiffMaxMinCodingBlockSize;
    /// <summary>
    /// The value is computed as an int product in Parse and only widened when stored here.
    /// </summary>
    private long _picSizeInCtbsY;

    public int VideoParameterSetId { get { return _videoParameterSetId; } set { _videoParameterSetId = value; } }
    public int MaxSubLayers { get { return _maxSubLayers; } set { _maxSubLayers = value; } }
    public bool TemporalIdNestingFlag { get { return _temporalIdNestingFlag; } set { _temporalIdNestingFlag = value; } }
    public ProfileTierLevelSet ScalingListData { get { return _scalingListData; } set { _scalingListData = value; } }
    public int SequenceParameterSetId { get { return _sequenceParameterSetId; } set { _sequenceParameterSetId = value; } }
    public int ChromaFormatIdc { get { return _chromaFormatIdc; } set { _chromaFormatIdc = value; } }
    public bool SeparateColourPlaneFlag { get { return _separateColourPlaneFlag; } set { _separateColourPlaneFlag = value; } }
    public int PicWidthInLumaSamples { get { return _picWidthInLumaSamples; } set { _picWidthInLumaSamples = value; } }
    public int PicHeightInLumaSamples { get { return _picHeightInLumaSamples; } set { _picHeightInLumaSamples = value; } }
    public bool ConformanceWindowFlag { get { return _conformanceWindowFlag; } set { _conformanceWindowFlag = value; } }
    public int ConfWindowLeftOffset { get { return _confWindowLeftOffset; } set { _confWindowLeftOffset = value; } }
    public int ConfWindowRightOffset { get { return _confWindowRightOffset; } set { _confWindowRightOffset = value; } }
    public int ConfWindowTopOffset { get { return _confWindowTopOffset; } set { _confWindowTopOffset = value; } }
    public int ConfWindowBottomOffset { get { return _confWindowBottomOffset; } set { _confWindowBottomOffset = value; } }
    public int BitDepthLuma { get { return _bitDepthLuma; } set { _bitDepthLuma = value; } }
    public int BitDepthChroma { get { return _bitDepthChroma; } set { _bitDepthChroma = value; } }
    public int Log2MaxPicOrderCntLsb { get { return _log2MaxPicOrderCntLsb; } set { _log2MaxPicOrderCntLsb = value; } }
    public bool SubLayerOrderingInfoPresentFlag { get { return _subLayerOrderingInfoPresentFlag; } set { _subLayerOrderingInfoPresentFlag = value; } }
    public int Log2MinCodingBlockSize { get { return _log2MinCodingBlockSize; } set { _log2MinCodingBlockSize = value; } }
    public int Log2DiffMaxMinCodingBlockSize { get { return _log2DiffMaxMinCodingBlockSize; } set { _log2DiffMaxMinCodingBlockSize = value; } }
    public long PicSizeInCtbsY { get { return _picSizeInCtbsY; } set { _picSizeInCtbsY = value; } }
    /// <summary>
    /// The base receives the original offset and length, not the shifted start the bit reader uses.
    /// </summary>
    public SequenceParameterSet(byte[] data, int offset, int length) : base(data, offset, length) { }
};
class SequenceParameterSetReader
{
    public static SequenceParameterSet Parse(byte[] data, int offset, int length)
    {
        PatternSkipper skipper = new PatternSkipper();
        // Bit reading begins two bytes after offset, while the length is passed unchanged.
        BitReader reader = new BitReader(data, offset + 2, length, skipper)
        {
            BitPosition = 0
        };
        SequenceParameterSet p = new SequenceParameterSet(data, offset, length);
        p.VideoParameterSetId = reader.ReadBits(4);
        if (p.VideoParameterSetId > SequenceParameterSet.MaxVideoParameterSetId)
        {
            throw new ValueOutOfRangeException(string.Format("sps_video_parameter_set_id out of range {0}", p.VideoParameterSetId));
        }
        p.MaxSubLayers = reader.ReadBits(3) + 1;
        if (p.MaxSubLayers > SequenceParameterSet.MaxSubLayersCount)
        {
            throw new ValueOutOfRangeException(string.Format("sps_max_sub_laylers out of range {0}", p.MaxSubLayers));
        }
        p.TemporalIdNestingFlag = reader.ReadBit() != 0;
        ProfileTierLevelReader profileTierLevelReader = new ProfileTierLevelReader(reader);
        // The profile block must be read before the id below, because the reader only moves
        // forward through the bits.
        p.ScalingListData = profileTierLevelReader.ReadSubLayers(p.MaxSubLayers);
        p.SequenceParameterSetId = reader.ReadUnsignedExpGolomb();
        if (p.SequenceParameterSetId >= SequenceParameterSet.MaxSequenceParameterSetId)
        {
            throw new ValueOutOfRangeException(string.Format("sps_seq_parameter_set_id id out of range {0}", p.SequenceParameterSetId));
        }
        // The flag below is read from the stream only when this value is 3; otherwise it keeps its
        // default of false.
        p.ChromaFormatIdc = reader.ReadUnsignedExpGolomb(); // chroma_format_idc
        if (p.ChromaFormatIdc == 3)
        {
            p.SeparateColourPlaneFlag = reader.ReadBit() != 0; // separate_colour_plane_flag
        }
        if (p.SeparateColourPlaneFlag)
        {
            // With separate colour planes, the stored value changes from 3 to 0, so later users
            // see 0 and must check SeparateColourPlaneFlag to recover the original value.
            p.ChromaFormatIdc = 0; // force to 400
        }
        p.PicWidthInLumaSamples = reader.ReadUnsignedExpGolomb(); // pic_width_in_luma_samples
        p.PicHeightInLumaSamples = reader.ReadUnsignedExpGolomb(); // pic_height_in_luma_samples
        p.ConformanceWindowFlag = reader.ReadBit() != 0; // conformance_window_flag
        // When the flag is clear, all four offsets stay 0.
        if (p.ConformanceWindowFlag)
        {
            p.ConfWindowLeftOffset = reader.ReadUnsignedExpGolomb();
            p.ConfWindowRightOffset = reader.ReadUnsignedExpGolomb();
            p.ConfWindowTopOffset = reader.ReadUnsignedExpGolomb();
            p.ConfWindowBottomOffset = reader.ReadUnsignedExpGolomb(); // conf_win_*
        }
        // The coded values are offsets from 8; for example, a coded 2 gives a bit depth of 10.
        p.BitDepthLuma = reader.ReadUnsignedExpGolomb() + 8; // bit_depth_luma_minus8
        p.BitDepthChroma = reader.ReadUnsignedExpGolomb() + 8; // bit_depth_chroma_minus8
        p.Log2MaxPicOrderCntLsb = reader.ReadUnsignedExpGolomb() + 4; // log2_max_pic_order_cnt_lsb_minus4
        // The check applies after adding 4, with an upper limit of 16. For example, a coded 13
        // becomes 17 and throws, and the message subtracts 4 to report 13.
        if (p.Log2MaxPicOrderCntLsb > SequenceParameterSet.MaxVideoParameterSetId)
        {
            throw new ValueOutOfRangeException(string.Format("log2_max_pic_order_cnt_lsb_minus4 out range {0}", p.Log2MaxPicOrderCntLsb - 4));
        }
        p.SubLayerOrderingInfoPresentFlag = reader.ReadBit() != 0; // sps_sub_layer_ordering_info_present_flag
        int i1;
        // When the flag is clear, only the last sublayer's three values are read. For example,
        // MaxSubLayers = 3 gives one pass with i1 = 2, while a set flag gives three passes reading
        // nine values. The values are discarded but must be consumed to reach the fields that
        // follow.
        for (i1 = p.SubLayerOrderingInfoPresentFlag ? 0 : p.MaxSubLayers - 1; i1 < p.MaxSubLayers; i1++)
        {
            reader.ReadUnsignedExpGolomb();  // sps_max_dec_pic_buffering
            reader.ReadUnsignedExpGolomb();  // sps_num_reorder_pics
            reader.ReadUnsignedExpGolomb();  // sps_max_latency_increase
        }
        p.Log2MinCodingBlockSize = reader.ReadUnsignedExpGolomb() + 3; // log2_min_luma_coding_block_size_minus3
        p.Log2DiffMaxMinCodingBlockSize = reader.ReadUnsignedExpGolomb(); // log2_diff_max_min_luma_coding_block_size
        // For example, a coded minimum of 0 (giving 3) with a difference of 3 makes 6, a block
        // size of 64.
        int ctbLog2Size = p.Log2MinCodingBlockSize + p.Log2DiffMaxMinCodingBlockSize;
        // Only sizes of 2^4 to 2^6, that is 16 to 64 samples, are accepted.
        if (ctbLog2Size > SequenceParameterSet.MaxCtbLog2Size || ctbLog2Size < 4)
        {
            throw new ValueOutOfRangeException(string.Format("CTB size out of range 2^{0}", ctbLog2Size));
        }
        // Adding the block size minus one before shifting rounds up. For example, a width of 1920
        // with a log2 size of 6 gives (1920 + 63) >> 6 = 30, and a height of 1080 gives (1080 +
        // 63) >> 6 = 17.
        int picWidthInCtbsY = (p.PicWidthInLumaSamples + (1 << ctbLog2Size) - 1) >> ctbLog2Size;
        int picHeightInCtbsY = (p.PicHeightInLumaSamples + (1 << ctbLog2Size) - 1) >> ctbLog2Size;
        // For example, 30 × 17 = 510 blocks; the product is computed as an int before it is stored
        // in the long.
        p.PicSizeInCtbsY = picWidthInCtbsY * picHeightInCtbsY; // PicSizeInCtbsY
        return p;
    }
}
