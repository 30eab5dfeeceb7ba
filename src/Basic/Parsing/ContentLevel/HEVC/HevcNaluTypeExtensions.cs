/*
 * Classifies HEVC NAL unit types by comparing enum members and raw integer values against fixed
 * ranges, and every method is a pure predicate, so callers can combine them in any order.
 */
namespace Basic.Parsing.ContentLevel.HEVC
{
    static class HevcNaluTypeExtensions
    {
        public static bool IsIrapNaluRange(this HevcNaluType type) {
            // Both bounds are inclusive and rest on the enum's numeric order, so reordering its
            // members would change which types match.
            return type >= HevcNaluType.NAL_BLA_W_LP && type <= HevcNaluType.NAL_VPS;
        }

        public static bool IsIdr(this HevcNaluType type)
        {
            return type == HevcNaluType.NAL_IDR_W_RADL || type == HevcNaluType.NAL_IDR_N_LP;
        }

        
        public static bool IsBla(this HevcNaluType type)
        {
            return type == HevcNaluType.NAL_BLA_W_RADL || type == HevcNaluType.NAL_BLA_W_LP || type == HevcNaluType.NAL_BLA_N_LP;
        }

        public static bool IsKnownNonVclNalu(this HevcNaluType type)
        {
            // Mixes a member lower bound with the raw upper bound 35, and delegates the reserved
            // and unspecified ranges so they are defined in one place.
            return type >= HevcNaluType.NAL_VPS && (int)type <= 35 ||
                type == HevcNaluType.NAL_SEI_PREFIX || type == HevcNaluType.NAL_SEI_SUFFIX ||
                type.IsReservedOrUnspecifiedNonVcl();
        }

        public static bool IsReservedOrUnspecifiedNonVcl(this HevcNaluType type) {
            return (int)type >= 41 && (int)type <= 44 || type >= HevcNaluType.UNSPEC48 && type <= HevcNaluType.UNSPEC55;
        }
        
        public static bool IsKnownVclSlice(this HevcNaluType type)
        {
            // Any raw value up to 9 matches, plus the inclusive reserved VCL member range.
            return (int)type <= 9 ||
                type >= HevcNaluType.RESERVED_VCL16 && type <= HevcNaluType.RESERVED_VCL21;
        }
    }
}
