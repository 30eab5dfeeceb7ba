/*
 * Extension methods sort an HevcNaluType value into groups such as IDR, BLA, slice segment or
 * metadata, using equality checks and range comparisons that follow the enum's numeric order;
 * IsMetadataNalu reuses IsReservedOrUnspecifiedNonVcl for its reserved ranges.
 */
#pragma warning disable 0693 // type parameter has the same name as the type parameter from outer type

using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
namespace Basic
{
    using Basic.Parsing.ContentLevel.HEVC;

    internal static class HevcNaluTypeExtensions
    {
        public static bool IsIrapOrVpsType( this HevcNaluType nai_type)
        {
            // Inclusive range test, so any enum member whose value falls between NAL_BLA_W_LP and
            // NAL_VPS also counts; reordering the enum's values changes the result.
            return nai_type >= HevcNaluType.NAL_BLA_W_LP && nai_type <= HevcNaluType.NAL_VPS;
        }

        public static bool IsIdr( this HevcNaluType nai_type)
        {
            return nai_type == HevcNaluType.NAL_IDR_W_RADL || nai_type == HevcNaluType.NAL_IDR_N_LP;
        }

        public static bool IsBla( this HevcNaluType nai_type)
        {
            return nai_type == HevcNaluType.NAL_BLA_W_RADL || nai_type == HevcNaluType.NAL_BLA_W_LP || nai_type == HevcNaluType.NAL_BLA_N_LP;
        }

        public static bool IsMetadataNalu( this HevcNaluType nai_type)
        {
            return nai_type == HevcNaluType.NAL_VPS || nai_type == HevcNaluType.NAL_SPS || nai_type == HevcNaluType.NAL_PPS || nai_type == HevcNaluType.NAL_AUD || nai_type == HevcNaluType.NAL_SEI_PREFIX || nai_type == HevcNaluType.NAL_SEI_SUFFIX || nai_type.IsReservedOrUnspecifiedNonVcl();
        }

        public static bool IsReservedOrUnspecifiedNonVcl( this HevcNaluType nai_type)
        {
            // Two inclusive ranges, with both ends counted; values lying between the two ranges
            // return false.
            return (nai_type >= HevcNaluType.NAL_RSV_NVCL41 && nai_type <= HevcNaluType.NAL_RSV_NVCL44) || (nai_type >= HevcNaluType.NAL_UNSPEC48 && nai_type <= HevcNaluType.NAL_UNSPEC55);
        }

        public static bool IsSliceSegment( this HevcNaluType nai_type)
        {
            // Every value at or below NAL_RASL_R counts, including any lower enum values, plus the
            // inclusive span from NAL_BLA_W_LP to NAL_CRA_NUT.
            return nai_type <= HevcNaluType.NAL_RASL_R || (nai_type >= HevcNaluType.NAL_BLA_W_LP && nai_type <= HevcNaluType.NAL_CRA_NUT);
        }
    }
}
