/// <summary>
/// Extension predicates that classify an HevcNaluType by casting it to int and testing inclusive
/// ranges, or by comparing it with named members. None keep state, and IsNonSliceControlNal falls
/// back on IsReservedNonVclNal.
/// </summary>
internal static class HevcNaluTypeExtensions 
{
    public static bool IsIrapOrReservedRange(this Basic.Parsing.ContentLevel.HEVC.HevcNaluType a)
    {
        // Both bounds are inclusive, so 16 through 32 return true and 15 or 33 return false.
        return (int)a >= (int)0x10 && (int)a <= 0x20;
    }
    public static  bool IsIdrPicture(this Basic.Parsing.ContentLevel.HEVC.HevcNaluType a)
    {
        return a == Basic.Parsing.ContentLevel.HEVC.HevcNaluType.NAL_IDR_W_RADL || a == Basic.Parsing.ContentLevel.HEVC.HevcNaluType.NAL_IDR_N_LP;
    }
    public static  bool IsBlaPicture(this Basic.Parsing.ContentLevel.HEVC.HevcNaluType a)
    {
        return a == Basic.Parsing.ContentLevel.HEVC.HevcNaluType.NAL_BLA_W_RADL || a == Basic.Parsing.ContentLevel.HEVC.HevcNaluType.NAL_BLA_W_LP || a == Basic.Parsing.ContentLevel.HEVC.HevcNaluType.NAL_BLA_N_LP;
    }
    public static bool IsNonSliceControlNal(this Basic.Parsing.ContentLevel.HEVC.HevcNaluType a)
    {
        // && binds tighter than ||, so 32 through 35 form one alternative and each SEI member is a
        // separate one.
        if ((int)a >= (int)0x20 &&
            (int)a <= 0x23 ||
            a == Basic.Parsing.ContentLevel.HEVC.HevcNaluType.NAL_SEI_PREFIX ||
            a == Basic.Parsing.ContentLevel.HEVC.HevcNaluType.NAL_SEI_SUFFIX
            )
            return true;

        // Values not matched above return the reserved-range result.
        return a.IsReservedNonVclNal();
    }


    public static bool IsReservedNonVclNal(this Basic.Parsing.ContentLevel.HEVC.HevcNaluType a)
    {
        return ((int)a >= (int)0x29 && (int)a <= 0x2C) ||
               ((int)a >= (int)0x30 && (int)a <= 0x37);

    }
    // проверка на слайс
    public static bool IsSlicePictureNal(this Basic.Parsing.ContentLevel.HEVC.HevcNaluType a)
    {
        // Values 0 through 9 and 16 through 21 return true, while 10 through 15 return false.
        return ((int)a <= (int)0x09) ||
                ((int)a >= (int)0x10 && (int)a <= 0x15);
    }
}
