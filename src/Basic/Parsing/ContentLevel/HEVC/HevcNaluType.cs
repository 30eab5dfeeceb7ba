namespace Basic.Parsing.ContentLevel.HEVC
{
    /// <summary>
    /// The nal_unit_type of an H.265 NAL unit header (ITU-T H.265, table 7-1). The reserved and unspecified
    /// values callers test ranges against carry their number in the name.
    /// </summary>
    public enum HevcNaluType
    {
        NAL_TRAIL_N = 0,
        NAL_TRAIL_R = 1,
        NAL_TSA_N = 2,
        NAL_TSA_R = 3,
        NAL_STSA_N = 4,
        NAL_STSA_R = 5,
        NAL_RADL_N = 6,
        NAL_RADL_R = 7,
        NAL_RASL_N = 8,
        NAL_RASL_R = 9,
        NAL_BLA_W_LP = 16,
        RESERVED_VCL16 = NAL_BLA_W_LP,
        NAL_BLA_W_RADL = 17,
        NAL_BLA_N_LP = 18,
        NAL_IDR_W_RADL = 19,
        NAL_IDR_N_LP = 20,
        NAL_CRA_NUT = 21,
        NAL_CRA = NAL_CRA_NUT,
        RESERVED_VCL21 = NAL_CRA_NUT,
        NAL_VPS = 32,
        NAL_SPS = 33,
        NAL_PPS = 34,
        NAL_AUD = 35,
        NAL_EOS = 36,
        NAL_EOB = 37,
        NAL_FD = 38,
        NAL_SEI_PREFIX = 39,
        NAL_SEI_SUFFIX = 40,
        NAL_RSV_NVCL41 = 41,
        NAL_RSV_VCL41 = 41,
        NAL_RSV_UNSPEC41 = 41,
        NAL_RSV_NVCL44 = 44,
        NAL_RSV_VCL44 = 44,
        NAL_RSV_UNSPEC44 = 44,
        NAL_UNSPEC48 = 48,
        NAL_RSV_UNSPEC48 = 48,
        UNSPEC48 = 48,
        NAL_UNSPEC55 = 55,
        NAL_RSV_UNSPEC55 = 55,
        UNSPEC55 = 55,
    }

    /// <summary>The slice_type of an H.265 slice header: 0 B, 1 P, 2 I; Undefined before a slice is read.</summary>
    public enum HevcSliceType
    {
        Undefined = -1,
        DirectPredictedSlice = 0,
        PredictedSlice = 1,
        IntraSlice = 2,
    }
}
