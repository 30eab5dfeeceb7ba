/*
 * Extension methods classify an HEVC NAL unit type by testing its integer value against fixed
 * ranges or matching named enum members, and hold no state, so call order never matters.
 */
namespace Basic.Parsing.ContentLevel.HEVC
{
    internal static class HevcNaluTypeExtensions
    {
        /// <summary>
        /// Returns true if the frame is a slice.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsSlice(this HevcNaluType type)
        {
            // Values 0 through 9 and 16 through 21 count as slices, so a value in the gap, such as
            // 12, returns false.
            return (int)type <= 9 || ((int)type >= 16 && (int)type <= 21);
        }

        public static bool IsIdr(this HevcNaluType type)
        {
            return type == HevcNaluType.NAL_IDR_W_RADL || type == HevcNaluType.NAL_IDR_N_LP;
        }

        public static bool IsBla(this HevcNaluType type)
        {
            return type == HevcNaluType.NAL_BLA_W_RADL || type == HevcNaluType.NAL_BLA_W_LP || type == HevcNaluType.NAL_BLA_N_LP;
        }

        public static bool IsNonVclOrReservedNal(this HevcNaluType type)
        {
            // Combines the 32 to 35 range, both SEI members and every value
            // IsReservedOrUnspecifiedNal accepts.
            return ((int)type >= 32 && (int)type <= 35) || type == HevcNaluType.NAL_SEI_PREFIX || type == HevcNaluType.NAL_SEI_SUFFIX || type.IsReservedOrUnspecifiedNal();
        }

        public static bool IsReservedOrUnspecifiedNal(this HevcNaluType type)
        {
            // Two disjoint inclusive ranges, so 45 to 47 and anything above 55 return false.
            return ((int)type >= 41 && (int)type <= 44) || ((int)type >= 48 && (int)type <= 55);
        }

        public static bool IsIrapOrReservedIrap(this HevcNaluType type)
        {
            // Inclusive at both ends, so 16 and 32 both return true.
            return (int)type >= 16 && (int)type <= 32;
        }
    }
}
